using System.Data.OleDb;

namespace cysafen
{
	//-- contributions typically transient working variables
	public class RsrcContribution
	{
		//-- the person contributing hours toward the total
		public string sGuid					= "";
		public string sName					= "";

		//-- their contribution in hours
		public double dHours					= 0;

		//-- define whether they are classed as contributing over a specified time or at the outset
		public bool bTimephased				= false;

		/// <summary>
		/// Contribution with empty name and id, zero hours and not timephased.
		/// </summary>
		public RsrcContribution()
		{
		}

		/// <summary>
		/// Copies every field. A field added to this class must also be copied here.
		/// </summary>
		public RsrcContribution( RsrcContribution Src )
		{
			this.sGuid							= Src.sGuid;
			this.sName							= Src.sName;
			this.dHours							= Src.dHours;
			this.bTimephased					= Src.bTimephased;
		}
	}
}
