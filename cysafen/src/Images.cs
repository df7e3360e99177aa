/*
 * Loads PNG images embedded as manifest resources, looks them up by the resource-name constants
 * declared here, and converts images to bytes, base64 data URLs and HTML. GetImage searches for a
 * resource, decodes it into a Bitmap, tags it with its resource name and keeps that one instance
 * in the shared ImageDictionary, so every later request for the name gets the same object.
 * GetImageNameByPreferredSize rewrites the "@16px" part of a name so a caller can ask for another
 * embedded size. GetBase64UrlString reuses a stored string only for an image that is the very
 * instance held in ImageDictionary under its Tag, and stores new strings in Base64UrlByImageName.
 * Encoding locks on the image, because cached images are shared across callers and threads.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Collections.Concurrent;

namespace cysafen
{
	public class Images
	{
		/// <summary>
		/// Data URL strings keyed by resource name, filled only by GetBase64UrlString and only for
		/// images that are the instance ImageDictionary holds under that name. Nothing in this
		/// class removes an entry, so a string stays for the life of the process.
		/// </summary>
		private static readonly ConcurrentDictionary<string, string> Base64UrlByImageName =
			new ConcurrentDictionary<string, string>();

		/// <summary>
		/// Leading part that every resource name below begins with, matching the manifest name of
		/// an embedded file under the images folder.
		/// </summary>
		public static string IMAGEPREFIX = "cysafen.images.";
		public const int EIGHTPIXELS = 8;
		public static string RECORD_TIMELOG_ENABLED = "cysafen.images.enabled.time@16px.png";
		public static string RECORD_TIMELOG_DISABLED = "cysafen.images.disabled.time@16px.png";
		public static string RECORD_EXPENSE_ENABLED = "cysafen.images.enabled.money-banknote-filled@16px.png";
		public static string RECORD_USER_ENABLED = "cysafen.images.enabled.people-man-5-filled@16px.png";
		public static string RECORD_USER_DISABLED = "cysafen.images.disabled.people-man-5-filled@16px.png";
		public static string MCPCLIENT_ASSISTANT = "cysafen.images.enabled.mcp-client-assistant@16px.png";
		public static string MCPCLIENT_TERMINAL = "cysafen.images.enabled.mcp-client-terminal@16px.png";
		public static string MCPCLIENT_INSPECTOR = "cysafen.images.enabled.mcp-client-inspector@16px.png";
		public static string MCPCLIENT_GENERIC = "cysafen.images.enabled.mcp-client-generic@16px.png";
		public static string RECORD_USER_WORKGROUP = "cysafen.images.enabled.people-man-5-filled-user-group-filled@16px.png";
		public static string RECORD_USER_TOPGROUP = "cysafen.images.enabled.company-building-filled-user-group-filled@16px.png";
		public static string RECORD_USER_LOGGEDIN = "cysafen.images.enabled.people-man-5-filled-secure-filled@16px.png";
		public static string RECORD_CLIENT_ENABLED = "cysafen.images.enabled.people-man-6-filled@16px.png";
		public static string RECORD_CLIENT_DISABLED = "cysafen.images.disabled.people-man-6-filled@16px.png";
		public static string RECORD_PROJECT_ENABLED = "cysafen.images.enabled.gear-filled@16px.png";
		public static string RECORD_PROJECT_DISABLED = "cysafen.images.disabled.gear@16px.png";
		public static string RECORD_PROJECTTASK_ENABLED = "cysafen.images.enabled.gear-filled-execute-filled@16px.png";
		public static string RECORD_PROJECTTASK_DISABLED = "cysafen.images.disabled.gear-filled-execute-filled@16px.png";
		public static string RECORD_SUBPROJECT_ENABLED = "cysafen.images.enabled.gear-filled-gear@16px.png";
		public static string RECORD_SUBPROJECT_DISABLED = "cysafen.images.enabled.gear-filled-gear@16px.png";
		public static string RECORD_CATEGORY_ENABLED = "cysafen.images.enabled.clipboard-text@16px.png";
		public static string RECORD_TIMEOFF_ENABLED = "cysafen.images.enabled.beach-access@16px.png";
		public static string RECORD_TIMEOFF_DISABLED = "cysafen.images.enabled.beach-access@16px.png";
		public static string RECORD_TIMEOFFREASON_ENABLED = "cysafen.images.enabled.beach-access-bookmark@16px.png";
		public static string RECORD_TIMEOFFPOLICY_ENABLED = "cysafen.images.enabled.beach-access-tools@16px.png";
		public static string RECORD_INVENTORY_ENABLED = "cysafen.images.enabled.factory-shipment-filled@16px.png";
		public static string RECORD_INVBOM_ENABLED = "cysafen.images.enabled.document-text-picture@16px.png";
		public static string RECORD_PORTFOLIO_ENABLED = "cysafen.images.enabled.shopping-basket-gear-filled@16px.png";
		public static string RECORD_ASSYLINE_ENABLED = "cysafen.images.enabled.conveyor-belt-packages-filled_small@16px.png";
		public static string RECORD_BANK_ENABLED = "cysafen.images.enabled.bank@16px.png";
		public static string RECORD_ACCOUNT_ENABLED = "cysafen.images.enabled.account-book-money-coins-filled@16px.png";
		public static string RECORD_HOLIDAY_ENABLED = "cysafen.images.enabled.calendar-selection-day-user-group-filled@16px.png";
		public static string RECORD_HOLIDAY_DISABLED = "cysafen.images.disabled.calendar-selection-day-user-group-filled@16px.png";
		public static string RECORD_EXPTRIP_ENABLED = "cysafen.images.enabled.money-banknote-filled-travel@16px.png";
		public static string RECORD_EXPTYPE_ENABLED = "cysafen.images.enabled.money-banknote-filled-tag@16px.png";
		public static string RECORD_VEHICLE_ENABLED = "cysafen.images.enabled.delivery@16px.png";
		public static string RECORD_PAYPERIOD_ENABLED = "cysafen.images.enabled.calendar-selection@16px.png";
		public static string RECORD_INVOICE_ENABLED = "cysafen.images.enabled.document-text-money-banknote@16px.png";
		public static string RECORD_BILLINGUSER_ENABLED = "cysafen.images.enabled.money-banknote-filled-user-filled@16px.png";
		public static string RECORD_BILLINGCATEGORY_ENABLED = "cysafen.images.enabled.money-banknote-filled-clipboard@16px.png";
		public static string RECORD_LICENSES_ENABLED = "cysafen.images.enabled.license-user-group-filled@16px.png";
		public static string RECORD_TOOLCONTROL_ENABLED = "cysafen.images.enabled.tool-wrench@16px.png";
		public static string RECORD_SCRIPT_ENABLED = "cysafen.images.enabled.script-filled@16px.png";
		public static string RECORD_BARCODEREQ_ENABLED = "cysafen.images.enabled.barcode-info-filled@16px.png";
		public static string RECORD_BARCODEMACRO_ENABLED = "cysafen.images.enabled.barcode@16px.png";
		public static string RECORD_OVERTIME_ENABLED = "cysafen.images.enabled.time-user-filled@16px.png";
		public static string RECORD_SCHEDULEDREPORT_ENABLED = "cysafen.images.enabled.report-time@16px.png";
		public static string RECORD_ROLE_ENABLED = "cysafen.images.enabled.people-man-5-filled-tools-filled@16px.png";
		public static string RECORD_AIPROVIDER_ENABLED = "cysafen.images.enabled.artificial-intelligence@16px.png";
		public static string RECORD_AIMODEL_ENABLED = "cysafen.images.enabled.artificial-intelligence-model@16px.png";
		public static string RECORD_MACHINE_ENABLED = "cysafen.images.enabled.robot-arm-filled@16px.png";
		public static string RECORD_MATERIALS_ENABLED = "cysafen.images.enabled.part-bolt-nut-filled@16px.png";
		public static string FOLDER_CLOSED = "cysafen.images.enabled.folder-filled@16px.png";
		public static string FOLDER_OPENED = "cysafen.images.enabled.folder-open-filled@16px.png";
		public static string FOLDER_NETWORK = "cysafen.images.enabled.folder-open-filled-globe@16px.png";
		public static string HARD_DRIVE = "cysafen.images.enabled.drive-network@16px.png";
		public static string LOGO = "cysafen.images.logo.st256.png";
		public static string LOGO32 = "cysafen.images.logo.st32.png";
		public static string LOGO256 = "cysafen.images.logo.st256.png"; 
		public static string LOGO300 = "cysafen.images.logo.st300.png";
		public static string LOGO512 = "cysafen.images.logo.st512.png";
		public static string HOME = "cysafen.images.enabled.home@16px.png";
		public static string PROPERTIES_ENABLED = "cysafen.images.enabled.view-details@16px.png";
		public static string TOTALS_ENABLED = "cysafen.images.enabled.window-spreadsheet@16px.png";
		public static string CALENDAR_ENABLED = "cysafen.images.enabled.calendar-1@16px.png";
		public static string BILLING_ENABLED = "cysafen.images.enabled.money-banknote@16px.png";
		public static string BILLING_DISABLED = "cysafen.images.disabled.money-banknote@16px.png";
		public static string DOCUMENT_ENABLED = "cysafen.images.enabled.document-text-picture@16px.png";
		public static string DOCUMENT_MISSING = "cysafen.images.enabled.document-text-picture-error-filled@16px.png";
		public static string REFRESH = "cysafen.images.enabled.symbol-update@16px.png";
		public static string IMPORT = "cysafen.images.enabled.document-text-import@16px.png";
		public static string EXPORT = "cysafen.images.enabled.document-text-export@16px.png";
		public static string TIMESHEET = "cysafen.images.enabled.time-user-filled@16px.png";
		public static string WIPJOBS = "cysafen.images.enabled.table-gear-filled@16px.png";
		public static string WIPEMPLOYEES = "cysafen.images.enabled.table-user-filled@16px.png";
		public static string COMPUTER = "cysafen.images.enabled.computer-desktop@16px.png";
		public static string SEARCH = "cysafen.images.enabled.zoom@16px.png";
		public static string ROCKER_EXPAND = "cysafen.images.enabled.symbol-angle-right@16px.png";
		public static string ROCKER_COLLAPSE = "cysafen.images.enabled.symbol-angle-down@16px.png";
		public static string WARNING = "cysafen.images.enabled.warning@16px.png";
		public static string STOP = "cysafen.images.enabled.stop@16px.png";
		public static string ALERT = "cysafen.images.enabled.warning@16px.png";
		public static string CHARTBARS = "cysafen.images.enabled.graph-bars@16px.png";
		public static string GRID = "cysafen.images.enabled.view-details@16px.png";
		public static string CARDS = "cysafen.images.enabled.view-medium-icons@16px.png";
		public static string TABLE = "cysafen.images.enabled.window-spreadsheet@16px.png";
		public static string INTERNET = "cysafen.images.enabled.internet@16px.png";
		public static string VIDEO = "cysafen.images.enabled.social-youtube-filled@16px.png";
		public static string HELP = "cysafen.images.enabled.support@16px.png";
		public static string SUPPORT = "cysafen.images.enabled.support-filled@16px.png";
		public static string REPORT = "cysafen.images.enabled.report@16px.png";
		public static string CUSTOMREPORT = "cysafen.images.enabled.report-internet@16px.png";
		public static string BARCODE = "cysafen.images.enabled.barcode@16px.png";
		public static string QRCODE = "cysafen.images.enabled.qr-code@16px.png";
		public static string BARCODEWEBPAGE = "cysafen.images.enabled.barcode-globe@16px.png";
		public static string TAPTOSTART = "cysafen.images.enabled.hand-touch@16px.png";
		public static string VIEWS = "cysafen.images.enabled.view-details@16px.png";
		public static string FILTER = "cysafen.images.enabled.filter@16px.png";
		public static string FILTERLIST = "cysafen.images.enabled.task-list-filter@16px.png";
		public static string OPTTIONSMENU = "cysafen.images.enabled.menu-hamburger-execute-filled@16px.png";
		public static string SUCCESS = "cysafen.images.enabled.success@16px.png";
		public static string FAIL = "cysafen.images.enabled.fail@16px.png";
		public static string UP = "cysafen.images.enabled.arrow-drop-up@16px.png";
		public static string DOWN = "cysafen.images.enabled.arrow-drop-down@16px.png";
		public static string USERPASSWORD = "cysafen.images.enabled.people-man-5-filled-key-filled@16px.png";
		public static string PROJECTREVENUE = "cysafen.images.enabled.gear-filled-money-banknote@16px.png";
		public static string EMAIL = "cysafen.images.enabled.mail-email@16px.png";
		public static string WORKING = "cysafen.images.enabled.execute@16px.png";
		public static string TEXT = "cysafen.images.enabled.letter-a@16px.png";
		public static string FONT = "cysafen.images.enabled.letter-a@16px.png";
		public static string IMAGE = "cysafen.images.enabled.type-image@16px.png"; 
		public static string GRAPHIC = "cysafen.images.enabled.dashboard@16px.png"; 
		public static string DASHBOARD = "cysafen.images.enabled.dashboard@16px.png"; 
		public static string DOWNLOAD = "cysafen.images.enabled.button-download@16px.png"; 
		public static string INVISIBLE = "cysafen.images.enabled.invisible@16px.png";
		public static string BACK_ENABLED = "cysafen.images.enabled.button-arrow-left@16px.png";
		public static string FWRD_ENABLED = "cysafen.images.enabled.button-arrow-right@16px.png";
		public static string BACK_DISABLED = "cysafen.images.disabled.button-arrow-left@16px.png";
		public static string FWRD_DISABLED = "cysafen.images.disabled.button-arrow-right@16px.png";
		public static string MIC_ON = "cysafen.images.enabled.microphone@16px.png";
		public static string MIC_OFF = "cysafen.images.enabled.microphone-no@16px.png";
		public static string LOGOUT = "cysafen.images.enabled.logout@16px.png";
		public static string SUBSCRIPTION = "cysafen.images.enabled.certificate-business-filled@16px.png";
		public static string CAMERA = "cysafen.images.enabled.camera@16px.png";
		public static string CHAT = "cysafen.images.enabled.chat@16px.png";
		public static string SKINS = "cysafen.images.enabled.tool-painter-brush-filled@16px.png"; 
		public static string PRINT = "cysafen.images.enabled.printer@16px.png";
		public static string PRINTSETUP = "cysafen.images.enabled.print-setup@16px.png"; 
		public static string PRINTPREVIEW = "cysafen.images.enabled.print-preview@16px.png"; 
		public static string DATABASE = "cysafen.images.enabled.database-filled@16px.png";
		public static string SQLSERVER = "cysafen.images.enabled.sqlserver@16px.png";
		public static string MSACCESS = "cysafen.images.enabled.msaccess@16px.png";
		public static string ADD = "cysafen.images.enabled.button-add@16px.png"; 
		public static string NEW = "cysafen.images.enabled.button-add@16px.png"; 
		public static string EDIT = "cysafen.images.enabled.tool-pencil@16px.png"; 
		public static string DELETE = "cysafen.images.enabled.button-cancel@16px.png";
		public static string CANCEL = "cysafen.images.enabled.button-cancel@16px.png";
		public static string REMOVE = "cysafen.images.enabled.button-remove@16px.png";
		public static string EXIT = "cysafen.images.enabled.button-cancel@16px.png";
		public static string CHECK = "cysafen.images.enabled.button-ok@16px.png";
		public static string COPY = "cysafen.images.enabled.clipboard-copy-text@16px.png";
		public static string PASTE = "cysafen.images.enabled.clipboard-paste@16px.png";
		public static string PROJECTADD = "cysafen.images.enabled.gear-filled-add-filled@16px.png";
		/// <summary>
		/// Static field initializers run in the order they are written, so RECORD_CLIENT_ENABLED is
		/// already set when this line copies its value. Assigning a new value to
		/// RECORD_CLIENT_ENABLED later would leave CLIENTADD with the old name.
		/// </summary>
		public static string CLIENTADD = Images.RECORD_CLIENT_ENABLED;
		public static string ACTIVE = "cysafen.images.enabled.button-ok@16px.png";
		public static string INACTIVE = "cysafen.images.disabled.button-ok@16px.png";
		public static string LINK_PREDECESSOR = "cysafen.images.enabled.link-arrow-top-right@16px.png";
		public static string LINK_SUCCESSOR = "cysafen.images.enabled.link-arrow-bottom-right@16px.png";
		public static string LINK_BREAK = "cysafen.images.enabled.link-cancel-filled@16px.png";
		public static string LINK_LAG = "cysafen.images.enabled.link-time@16px.png";
		public static string LINKED = "cysafen.images.enabled.link@16px.png";
		public static string PROJECTTASK_MILESTONE = "cysafen.images.enabled.gear-filled-execute@16px.png";
		public static string PROJECTTASK_COMPLETED = "cysafen.images.enabled.gear-filled-ok-filled@16px.png";
		public static string TIMER_START_ENABLED = "cysafen.images.enabled.time-media-play-filled@16px.png";
		public static string TIMER_START_DISABLED = "cysafen.images.disabled.time-media-play-filled@16px.png";
		public static string TIMER_STOP_ENABLED = "cysafen.images.enabled.time-media-stop-filled@16px.png";
		public static string TIMER_STOP_DISABLED = "cysafen.images.disabled.time-media-stop-filled@16px.png";
		public static string TIMER_RUNNING_ENABLED = "cysafen.images.enabled.delay@16px.png";
		public static string TIMER_RUNNING_DISABLED = "cysafen.images.disabled.delay@16px.png";
		public static string MSEXCEL = "cysafen.images.enabled.ms-excel-icon@16px.png";
		public static string MSWORD = "cysafen.images.enabled.ms-word-icon@16px.png";
		public static string MSPROJECT = "cysafen.images.enabled.ms-project-icon@16px.png";
		public static string HTML = "cysafen.images.enabled.document-color-blue-filled-internet@16px.png";
		public static string QUICKBOOKS = "cysafen.images.enabled.quickbooks-icon@16px.png";
		public static string GOOGLE = "cysafen.images.enabled.social-google-1-filled@16px.png";
		/// <summary>
		/// These two names have no "@" part, so a preferred-size lookup gives back the same name
		/// and loads the same image.
		/// </summary>
		public static string INTUITQBLOGO = "cysafen.images.enabled.intuit-quickbooks-logo.png";
		public static string CONNECTTOQUICKBOOKS = "cysafen.images.enabled.connect-to-quickbooks.png";
		/// <summary>
		/// Shared cache of decoded images keyed by resource name. Callers get the stored instance
		/// itself, so disposing or drawing on an image taken from here changes it for every other
		/// user. GetBase64UrlString also checks this dictionary to decide whether a data URL may be
		/// cached.
		/// </summary>
		public static ConcurrentDictionary<string, Image> ImageDictionary = new ConcurrentDictionary<string, Image>();

		/// <summary>
		/// Uses a new Images instance so that GetType() inside GetImage resolves to this class's
		/// assembly, and passes no alternate assembly.
		/// </summary>
		public static Image GetImageStatic(string sImageName)
		{
			return new Images().GetImage(sImageName);
		}

		/// <summary>
		/// Returns the cached instance when one exists, otherwise searches for the resource in this
		/// object's assembly and then in the entry assembly, decodes it and caches it.
		/// AlternateAssembly is only consulted when there is no entry assembly at all, so with an
		/// entry assembly present a resource held only in AlternateAssembly is not found. Returns
		/// null for an empty name or a name found nowhere.
		/// </summary>
		public Image GetImage(string sImageName, Assembly AlternateAssembly = null)
		{
			// Manifest names are stored in the format: (cysafen.images.enabled.clipboard-text@16px.png)
			if (string.IsNullOrEmpty(sImageName))
			{
				return null;
			}

			// A key whose value is null is treated as absent, so the resource is searched for and
			// decoded again.
			if (ImageDictionary.ContainsKey(sImageName) && ImageDictionary[sImageName] != null)
			{
				return ImageDictionary[sImageName];
			}

			// GetType() gives the runtime type, so for a subclass this searches the subclass's
			// assembly, not necessarily the one holding the Images class.
			Assembly thisExecutingAssembly = GetType().Assembly;

			string[] resourceNames = thisExecutingAssembly.GetManifestResourceNames();
			// The name must match a manifest name exactly; a missing name gives a null stream
			// rather than an exception.
			Stream stream = thisExecutingAssembly.GetManifestResourceStream(sImageName);
			if (stream == null)
			{
				// GetEntryAssembly can return null, for example when the process was not started
				// from a managed executable, and only then does the search fall to
				// AlternateAssembly.
				thisExecutingAssembly = Assembly.GetEntryAssembly();
				if (thisExecutingAssembly != null)
				{
					resourceNames = thisExecutingAssembly.GetManifestResourceNames();
					stream = thisExecutingAssembly.GetManifestResourceStream(sImageName);
				}
				else
				{
					if (AlternateAssembly != null)
					{
						resourceNames = AlternateAssembly.GetManifestResourceNames();
						stream = AlternateAssembly.GetManifestResourceStream(sImageName);
					}
				}
			}

			if (stream != null)
			{
				// The resource stream is not disposed, since the Bitmap may keep reading from its
				// source stream for as long as it lives.
				Image image = new Bitmap(stream);
				// The Tag holds the resource name so GetBase64UrlString can recognise this
				// instance as the cached one and reuse its data URL.
				image.Tag = sImageName;
				// If two threads load the same name at once, each decodes its own Bitmap and the
				// later write to the dictionary wins; the other caller keeps an image that is no
				// longer the stored one.
				ImageDictionary[sImageName] = image;
				return image;
			}

			// Nothing is cached for a missing name, so each later call for it searches the
			// assemblies again.
			return null;
		}

		public static string GetImageNameByPreferredSize(string sGetImageName, int nPreferredPixels)
		{
			if (string.IsNullOrEmpty(sGetImageName))
			{
				// Null and empty input both give an empty string here, while the image-returning
				// wrappers give null.
				return "";
			}
			string sFileName = sGetImageName;
			// find the @#px in the file name
			// note sFullFilePath may not exist
			int nAtPx = -1;
			// LastIndexOf is used so an "@" earlier in the name is left alone and only the final
			// size part is replaced.
			nAtPx = sFileName.LastIndexOf('@');
			// a valid file name would have one or more characters
			if (nAtPx > 0)
			{
				int nDotPos = sFileName.IndexOf('.', nAtPx);
				if (nDotPos > nAtPx)
				{
					// this is a valid pixel specification with (generally) one letter (p) and as many
					// digits as the user wishes to specify
					// use text before the @ and text after .
					string sPreferredFileNameBegin = sFileName.Substring(0, nAtPx);
					// Whatever stood between the "@" and the dot is dropped, so "@2x" or "@16px"
					// are both replaced the same way.
					string sPreferredFileNameMid = "@" + nPreferredPixels.ToString() + "px";
					// Keeps everything from the dot to the end, so the extension, and any further
					// dotted parts after the size, stay as they were.
					string sPreferredFileNameEnd = sFileName.Substring(nDotPos, sFileName.Length - nDotPos);
					return sPreferredFileNameBegin + sPreferredFileNameMid + sPreferredFileNameEnd;
				}
			}
			// A name with no '@' after the first character, or no dot after the '@', comes back
			// unchanged and the preferred size is ignored. "cysafen.images.logo.st256.png" is one
			// such name.
			return sFileName;
		}

		/// <summary>
		/// Static form of GetImageByPreferredSize that builds a fresh instance, so the lookup
		/// starts from this class's assembly.
		/// </summary>
		public static Image GetImageByPreferredSizeStatic(string sGetImageName, int nPreferredPixels)
		{
			if (string.IsNullOrEmpty(sGetImageName))
			{
				return null;
			}
			return new Images().GetImageByPreferredSize(sGetImageName, nPreferredPixels);
		}

		/// <summary>
		/// Loads only the rewritten name; if that size is not embedded the result is null, with no
		/// fallback to the size in the original name.
		/// </summary>
		public Image GetImageByPreferredSize(string sGetImageName, int nPreferredPixels)
		{
			if (string.IsNullOrEmpty(sGetImageName))
			{
				return null;
			}
			string sPreferredImageFile = GetImageNameByPreferredSize(sGetImageName, nPreferredPixels);
			return GetImage(sPreferredImageFile);
		}

		/// <summary>
		/// Forwards to ImageProcessor unchanged; the returned Bitmap is whatever ImageProcessor
		/// produces.
		/// </summary>
		public static Bitmap ResizeImageBySize(Image image, int width, int height)
		{
			return ImageProcessor.ResizeImageBySize(image, width, height);
		}

		/// <summary>
		/// Forwards to ImageProcessor unchanged; how dPercent is read, as a fraction or as a whole
		/// percent, is decided there.
		/// </summary>
		public static Bitmap ResizeImageByPercent(Image image, double dPercent)
		{
			return ImageProcessor.ResizeImageByPercent(image, dPercent);
		}

		/// <summary>
		/// Copies the cached image into a new Bitmap before making the icon handle, so the shared
		/// instance in ImageDictionary is not used for the handle. Returns null when the name
		/// cannot be loaded.
		/// </summary>
		public static Icon GetImageStaticAsIcon(string sImageName)
		{
			Image image = GetImageStatic(sImageName);
			if (image == null)
			{
				return null;
			}
			Bitmap bitmap = new Bitmap(image);
			if (bitmap == null)
			{
				return null;
			}
			return Icon.FromHandle(bitmap.GetHicon());
		}

		/// <summary>
		/// Locks on the image because the same Image object may be shared through ImageDictionary
		/// and GDI+ images do not support concurrent use. The lock is re-entrant for the same
		/// thread, so the inner lock taken by the format overload does not block.
		/// </summary>
		public static byte[] ImageToByteArray(Image image)
		{
			if (image == null)
			{
				return null;
			}

			lock (image)
			{
				return ImageToByteArrayLocked(image);
			}
		}

		/// <summary>
		/// Tries the image's own RawFormat first, so a PNG loaded from a resource is saved as PNG,
		/// then PNG, JPEG, BMP, TIFF, GIF, Icon, MemoryBmp, WMF, EMF and EXIF in that order,
		/// returning the first encoding that succeeds. A failed attempt only yields null and moves
		/// on to the next. The caller is not told which format the bytes use.
		/// </summary>
		private static byte[] ImageToByteArrayLocked(Image image)
		{
			byte[] imageToByteArray = null;

			try
			{
				// For an image created in memory, such as a resized copy, RawFormat reports
				// MemoryBmp, so this first attempt may give no bytes and the fallbacks below do
				// the work.
				imageToByteArray = Images.ImageToByteArray(image, image.RawFormat);
			}
			catch (Exception exc)
			{
				var sMessage = exc.Message;
			}
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Png);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Jpeg);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Bmp);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Tiff);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Gif);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Icon);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.MemoryBmp);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Wmf);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Emf);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			imageToByteArray = Images.ImageToByteArray(image, ImageFormat.Exif);
			if (imageToByteArray != null)
			{
				return imageToByteArray;
			}

			// if unable to convert using the RawFormat, Png, BMP, JPEG, TIFF, GIF, Icon, nor MemoryBmp,
			// then attempting to clone the image may work
			try
			{
				// The new Bitmap is a plain copy of the pixels, which can be saved as BMP when the
				// original object could not be saved in any format.
				imageToByteArray = Images.ImageToByteArray(new Bitmap(image), ImageFormat.Bmp);
				if (imageToByteArray != null)
				{
					return imageToByteArray;
				}
			}
			catch (Exception exc)
			{
				var sMessage = exc.Message;
			}

			return null;
		}

		/// <summary>
		/// Encodes the image in one given format into a new byte array. Any exception from Save,
		/// such as a format GDI+ cannot encode, is caught and turned into null.
		/// </summary>
		public static byte[] ImageToByteArray(Image image, ImageFormat TryImageFormat)
		{
			if (image == null)
			{
				return null;
			}
			try
			{
				lock (image)
				{
					using (var ms = new MemoryStream())
					{
						image.Save(ms, TryImageFormat);
						return ms.ToArray();
					}
				}
			}
			catch (Exception exc)
			{
				var sMessage = exc.Message;
			}
			return null;
		}

		/// <summary>
		/// Embeds the image as a data URL in the CSS background of an img element, scaled to fit
		/// inside and centred, with the element filling its container's width and height. The
		/// element has no src attribute, so the picture shows only through the background style.
		/// </summary>
		public static string ImageToObjectHtml(Image image, int nMaxHeight)
		{
			if (image == null)
			{
				return null;
			}
			string sData = GetBase64UrlString(image);
			return String.Concat("<img style=\"background: url(", sData, "); background-size: contain; background-repeat: no-repeat; background-position: center; width:100%; height:100%\" />");
		}

		/// <summary>
		/// Decodes the bytes into a new Bitmap and re-encodes it through GetBase64UrlString. The
		/// new Bitmap has no Tag, so the result is never cached, and the encoding follows the
		/// decoded image's RawFormat rather than copying the input bytes. Null or undecodable input
		/// raises inside the try and comes back as null.
		/// </summary>
		public static string ByteArrayToBase64ImageUrl(byte[] BinaryData)
		{
			try
			{
				using (var ms = new MemoryStream(BinaryData))
				{
					return GetBase64UrlString(new Bitmap(ms));
				}
			}
			catch (Exception exc)
			{
				var sMessage = exc.Message;
				return null;
			}
		}

		/// <summary>
		/// Null or unreadable bytes throw inside the try and give null instead of a Bitmap.
		/// </summary>
		public static Bitmap ByteArrayToImage(byte[] BinaryData)
		{
			try
			{
				// The stream is left open because GDI+ reads from the source stream for the
				// Bitmap's whole lifetime.
				var ms = new MemoryStream(BinaryData);
				return new Bitmap(ms);
			}
			catch (Exception exc)
			{
				var sMessage = exc.Message;
				return null;
			}
		}

		/// <summary>
		/// Builds a "data:image/png;base64," string from the image's bytes, reusing a stored string
		/// when the image is the cached resource instance. Returns null if the image is null or
		/// cannot be encoded in any format.
		/// </summary>
		public static string GetBase64UrlString(Image image)
		{
			if (image == null)
			{
				return null;
			}

			// After downscaling an image, Images.GetBase64UrlString() was taking longer, and more of the time,
			// to produce the result, but the underlying reason was not obvious.
			// Prior to ResizeImageBySize, the image had a RawFormat short name of "PNG".
			// Afterwards, image's RawFormat had a short name of "MemoryBmp" and emp.Length of 65548, which
			// explained why ImageToByteArrayLocked was moving along more slowly. Some caching and memoization
			// might result in an overall performance improvement. When the image tag matches a previously
			// cached key of the image dictionary which entry references the image by value equality, then
			// retrieve(?) the Base64UrlStringByImageName based on the image name.
			string tag = image.Tag as string;
			Image stored;
			// Caching is allowed only when the Tag is a non-empty string and ImageDictionary holds
			// this very object under it. A copy that carries the same Tag but has other pixels,
			// such as a resized image, is encoded afresh and does not touch the stored string.
			bool canCache = !string.IsNullOrEmpty(tag) &&
							ImageDictionary.TryGetValue(tag, out stored) &&
							ReferenceEquals(stored, image);

			string cached;
			if (canCache && Base64UrlByImageName.TryGetValue(tag, out cached))
			{
				return cached;
			}


			// Goes through the locking overload, so a shared cached image is not encoded by two
			// threads at once.
			byte[] data = ImageToByteArray(image);
			if (data == null)
			{
				return null;
			}
			string sBase64;
			try
			{
				// The data is not null at this point, so the conversion itself is not expected to
				// throw; a failure still comes back as null.
				sBase64 = Convert.ToBase64String(data);
			}
			catch (Exception exc)
			{
				var sMessage = exc.Message;
				sBase64 = null;
			}
			if (sBase64 == null)
			{
				return null;
			}

			// data:[<mediatype>][;base64],<data>
			// mediatype default is text/plain 
			var base64UrlString = "data:image/png;base64," + sBase64;

			// Store result in cache
			if (canCache)
			{
				// Only strings for the cached resource instances are stored, so the cache holds at
				// most one entry per resource name.
				Base64UrlByImageName[tag] = base64UrlString;
			}

			return base64UrlString;
		}

		/// <summary>
		/// Decodes a plain base64 string, without a "data:" prefix, into an image. Null, text that
		/// is not valid base64 and bytes that are not a readable image all raise inside the try and
		/// give null.
		/// </summary>
		public static Image Base64ToImage(string base64String)
		{
			try
			{
				byte[] imageBytes = Convert.FromBase64String(base64String);
				// The stream is left open because GDI+ reads from the source stream for the
				// image's whole lifetime.
				MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);
				return Image.FromStream(ms, true); // The 'true' parameter handles more advanced Image formats like Jpeg
			}
			catch (Exception exc)
			{
				var sMessage = exc.Message;
				return null;
			}
		}
	}
}
