namespace cysafen
{
	// The entries that ProgramConfig and ProgramPref hold lists of. Nothing reads their members yet.
	public class Functions { }
	public class LocalePreferences { }
	public class Employee { }
	public class Employer { }
	public class Database { }
}
