/*
 * Looks up a group's level, name and active flag by GUID, and finds its parent GUID.
 */
namespace cysafen
{
	public interface IViewGridGroup
	{
		bool GetGroupLevelInfo(string sGuid, ref int iLevel, ref string sGroupName, ref bool bActive);
		string GetParentGuid(string sGuid);
	}
}
