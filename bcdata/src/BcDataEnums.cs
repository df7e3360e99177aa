namespace bcdata
{
	// The values stored in the database that BcData compares with, named as its callers name them.
	// Their numbers are those in 001's copy of this code and in cysafen's BarcodeReqSet choices.

	// Tasks.EntryType of a time log: 3 marks a log started by a scan (see BcData.cs, HomeStartHere).
	public enum TaskLogType { Task = 3 }

	// BarcodeReq.ScanWhen: "Before work begins" = 0, "After work ends" = 1.
	public enum BarcodeReqScanWhenType { Before = 0 }

	// BarcodeReq.InfoType: "Time log" = 0, "Inventory" = 1 (an inventory scan consumes a quantity).
	public enum BarcodeReqIfType { Consumes = 1 }

	// BarcodeReq.Entry: "Scan" = 0, "Type" = 1.
	public enum BarcodeReqEntryType { Scanner = 0 }

	// The "Prefs\Active View" registry value: 3 is the current (admin's own) view.
	public enum ActiveViewType { Current = 3 }
}
