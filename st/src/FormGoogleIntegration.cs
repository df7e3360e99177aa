/*
 * A settings dialog that edits the shared Google credential record (service account, web and
 * desktop OAuth apps) and connects or disconnects the logged-in user's Google tokens. On Load it
 * fills the fields from GoogleIntegrationSet, clears _bLoading, checks the user's token state
 * through UserSet, and then stacks the visible group boxes. The auth-type combo drives both which
 * groups are shown and which credential blocks Save writes. Secrets are never shown: a cue banner
 * says whether one is stored, and a blank secret on save keeps the stored value. ShowStatus and
 * combo changes both go back through UpdateLayout, which moves the buttons and resizes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using cysafen;

namespace st
{
	/// <summary>
	/// All positions below FIRST_GROUP_Y are worked out at run time by UpdateLayout. The designer
	/// coordinates for the groups, status panel and buttons only hold until the first layout pass.
	/// </summary>
	public class FormGoogleIntegration : Form
	{
		/// <summary>
		/// Top of the first visible group; UpdateLayout and the designer both start stacking here.
		/// </summary>
		private const int FIRST_GROUP_Y = 120;

		/// <summary>
		/// The string overload passes the hint text straight through lParam. CharSet.Auto marshals
		/// it in the wide form that the cue-banner message reads.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

		/// <summary>
		/// Win32 message that sets the hint text an empty TextBox shows.
		/// </summary>
		private const int EM_SETCUEBANNER = 0x1501;

		/// <summary>
		/// Shows a grey hint in an empty box through the Win32 cue-banner message. Reading Handle
		/// creates the window handle if it does not exist yet.
		/// </summary>
		private static void SetSecretHint(TextBox tb, bool bHasSavedValue)
		{
			// Only whether a value exists is passed in, so the saved secret itself never reaches
			// the hint.
			string hint = bHasSavedValue ? "(saved — leave blank to keep)" : "(not set)";
			SendMessage(tb.Handle, EM_SETCUEBANNER, IntPtr.Zero, hint);
		}

		/// <summary>
		/// Stays true until LoadFromDatabase has finished. Setting AuthTypeComboBox.SelectedIndex
		/// raises SelectedIndexChanged, and this flag makes that early call to UpdateLayout do
		/// nothing.
		/// </summary>
		private bool _bLoading = true;

		/// <summary>
		/// InitializeComponent builds the controls and wires every event handler, including Load.
		/// No data is read until Load fires.
		/// </summary>
		public FormGoogleIntegration()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Order matters here. Load the values, clear _bLoading, and only then lay out once, so the
		/// layout uses the stored auth type.
		/// </summary>
		private void FormGoogleIntegration_Load(object? sender, EventArgs e)
		{
			// The size 32 matches the 32 x 32 picture box, which zooms whatever image it gets.
			GoogleLogoPictureBox.Image = Images.GetImageByPreferredSizeStatic(Images.GOOGLE, 32);
			LoadFromDatabase();
			_bLoading = false;
			// This runs before UpdateLayout, so the personal group already has its status text and
			// button states when it becomes visible.
			UpdatePersonalStatus();
			UpdateLayout();
		}

		/// <summary>
		/// Secret fields are always left blank. Saved secrets never reach the screen; the cue
		/// banner only tells whether one exists.
		/// </summary>
		private void LoadFromDatabase()
		{
			// Load and Save each fetch the record through this same call rather than keeping one
			// between them.
			GoogleIntegrationSet gi = GoogleIntegrationSet.GetOrCreate(Program.GlobalVars);

			int iAuthType = gi.GetAuthType();
			// Combo indexes are 0 None, 1 Service Account, 2 OAuth2 and 3 Both. A stored value
			// outside 0..3 falls back to None.
			AuthTypeComboBox.SelectedIndex = (iAuthType >= 0 && iAuthType <= 3) ? iAuthType : 0;

			// The stored key is read here only to choose the hint. It is not copied into any
			// control.
			gi.LoadServiceAccount(out string sSaEmail, out string sSaKey, out string sSaProjectId);
			SaClientEmailTextBox.Text = sSaEmail;
			SaPrivateKeyTextBox.Text = "";
			SaProjectIdTextBox.Text = sSaProjectId;
			SetSecretHint(SaPrivateKeyTextBox, !string.IsNullOrEmpty(sSaKey));

			// The third value is not used on load. SaveButton_Click reads it again and passes it
			// back unchanged.
			gi.LoadWebOAuthApp(out string sOAuthId, out string sOAuthSecret, out _);
			OAuthClientIdTextBox.Text = sOAuthId;
			OAuthClientSecretTextBox.Text = "";
			SetSecretHint(OAuthClientSecretTextBox, !string.IsNullOrEmpty(sOAuthSecret));

			gi.LoadDesktopOAuthApp(out string sDesktopId, out string sDesktopSecret);
			OAuthDesktopClientIdTextBox.Text = sDesktopId;
			OAuthDesktopClientSecretTextBox.Text = "";
			SetSecretHint(OAuthDesktopClientSecretTextBox, !string.IsNullOrEmpty(sDesktopSecret));
		}

		/// <summary>
		/// With no login the id is "", and a lookup that does not find exactly one record disables
		/// both buttons.
		/// </summary>
		private void UpdatePersonalStatus()
		{
			// The same id lookup is repeated in ClearButton_Click, so the two stay in step.
			string sUserId = Program.GlobalVars.UserLogin != null ? Program.GlobalVars.UserLogin.sUserId : "";
			UserSet us = new UserSet(Program.GlobalVars);
			us.QueryById(sUserId);

			if (!us.HasOneRecord())
			{
				PersonalStatusLabel.Text = "Status: User not found.";
				ConnectButton.Enabled = false;
				ClearButton.Enabled = false;
				return;
			}

			// The token values are discarded. Only the success result decides the status text and
			// whether Disconnect is enabled.
			if (us.LoadGoogleTokens(out _, out _, out _))
			{
				PersonalStatusLabel.Text = "Status: Google account is connected.";
				ClearButton.Enabled = true;
			}
			else
			{
				PersonalStatusLabel.Text = "Status: No Google account connected.";
				ClearButton.Enabled = false;
			}

			// Connect is enabled whenever exactly one user record matched, whether or not tokens
			// already exist.
			ConnectButton.Enabled = true;
		}

		/// <summary>
		/// Stacks the visible groups from FIRST_GROUP_Y with an 8 px gap, then puts the buttons
		/// below and resizes the form to fit. With "Both" the groups sit at 120, 318 and 500, and
		/// the status panel at 618. Without a status message the buttons are also at 618 and the
		/// client height is 618 + 25 + 12 = 655.
		/// </summary>
		private void UpdateLayout()
		{
			if (_bLoading) return;

			// After Load this is 0..3. With None (0) both flags are false, every group is hidden,
			// and the status panel starts at 120.
			int iAuthType = AuthTypeComboBox.SelectedIndex;
			// Service-account fields are shown for 1 and 3, and OAuth fields for 2 and 3.
			bool bShowSa = iAuthType == 1 || iAuthType == 3;
			bool bShowOAuth = iAuthType == 2 || iAuthType == 3;

			SaGroupBox.Visible = bShowSa;
			OAuthGroupBox.Visible = bShowOAuth;
			// The personal-account group only makes sense when an OAuth app is configured, so it
			// follows the OAuth visibility.
			PersonalGroupBox.Visible = bShowOAuth;

			// With Service Account only, the group sits at 120 and iY becomes 120 + 190 + 8 = 318.
			// With no status shown, the client height is 318 + 25 + 12 = 355.
			int iY = FIRST_GROUP_Y;

			if (bShowSa)
			{
				SaGroupBox.Top = iY;
				iY += SaGroupBox.Height + 8;
			}

			if (bShowOAuth)
			{
				OAuthGroupBox.Top = iY;
				iY += OAuthGroupBox.Height + 8;
			}

			if (bShowOAuth)
			{
				PersonalGroupBox.Top = iY;
				iY += PersonalGroupBox.Height + 8;
			}

			// The panel is placed even when it is hidden, so showing it later needs only another
			// layout pass.
			StatusPanel.Top = iY;
			// A hidden status panel takes no space, so the buttons move up into its place.
			int iBtnTop = StatusPanel.Visible ? iY + StatusPanel.Height + 8 : iY;

			SaveButton.Top = iBtnTop;
			CloseButton.Top = iBtnTop;

			// Only the height changes; the width stays 490. With Both and the status visible, the
			// buttons go to 618 + 36 + 8 = 662 and the height becomes 699.
			this.ClientSize = new Size(this.ClientSize.Width, iBtnTop + SaveButton.Height + 12);
		}

		/// <summary>
		/// An empty message hides the panel. The call to UpdateLayout is needed because the panel's
		/// visibility changes the button position and the form height.
		/// </summary>
		private void ShowStatus(string sMessage)
		{
			// The label is docked to fill the panel, so its text takes the panel's size.
			StatusLabel.Text = sMessage;
			StatusPanel.Visible = !string.IsNullOrEmpty(sMessage);
			UpdateLayout();
		}

		private void AuthTypeComboBox_SelectedIndexChanged(object? sender, EventArgs e)
		{
			UpdateLayout();
		}

		/// <summary>
		/// Each credential block is written only when its identifier field is non-blank. A blank
		/// secret or key field means the stored value is kept.
		/// </summary>
		private void SaveButton_Click(object? sender, EventArgs e)
		{
			try
			{
				// Every write below goes through this one object. Either a Save call or the final
				// Update persists it.
				GoogleIntegrationSet gi = GoogleIntegrationSet.GetOrCreate(Program.GlobalVars);

				int iAuthType = AuthTypeComboBox.SelectedIndex;
				// The index is stored as text, for example "3" for Both, in the same 0..3 scheme
				// that LoadFromDatabase reads back.
				gi.SetValue("AuthType", iAuthType.ToString());

				bool bSaved = false;

				if (iAuthType == 1 || iAuthType == 3)
				{
					// If the email is empty, the service-account block is skipped, and nothing
					// already stored is changed or cleared.
					if (!string.IsNullOrEmpty(SaClientEmailTextBox.Text.Trim()))
					{
						// Trimming means a key made only of whitespace counts as blank and keeps
						// the stored key.
						string sKey = SaPrivateKeyTextBox.Text.Trim();
						if (string.IsNullOrEmpty(sKey))
						{
							// The private key box is never filled on load, so a blank entry reuses
							// the stored key instead of overwriting it with "".
							gi.LoadServiceAccount(out _, out string sExisting, out _);
							sKey = sExisting;
						}

						gi.SaveServiceAccount(
							SaClientEmailTextBox.Text.Trim(),
							sKey,
							SaProjectIdTextBox.Text.Trim()
						);
						bSaved = true;
					}
				}

				if (iAuthType == 2 || iAuthType == 3)
				{
					if (!string.IsNullOrEmpty(OAuthClientIdTextBox.Text.Trim()))
					{
						string sSecret = OAuthClientSecretTextBox.Text.Trim();
						// The load always runs, even when a new secret was typed, because the
						// stored redirect URI must be written back with the new id.
						gi.LoadWebOAuthApp(out _, out string sExistingOAuth, out string sRedirectUri);
						if (string.IsNullOrEmpty(sSecret)) sSecret = sExistingOAuth;

						gi.SaveWebOAuthApp(OAuthClientIdTextBox.Text.Trim(), sSecret, sRedirectUri);
						bSaved = true;
					}
				}
				if (iAuthType == 2 || iAuthType == 3)
				{
					if (!string.IsNullOrEmpty(OAuthDesktopClientIdTextBox.Text.Trim()))
					{
						string sSecret = OAuthDesktopClientSecretTextBox.Text.Trim();
						// Web and desktop apps are separate blocks. Either one can be saved
						// without the other when its id field is blank.
						gi.LoadDesktopOAuthApp(out _, out string sExistingDesktop);
						if (string.IsNullOrEmpty(sSecret)) sSecret = sExistingDesktop;

						gi.SaveDesktopOAuthApp(OAuthDesktopClientIdTextBox.Text.Trim(), sSecret);
						bSaved = true;
					}
				}

				// Update runs only when none of the Save calls ran. In that case it is the only
				// write of the AuthType value set above.
				if (!bSaved)
					gi.Update();

				// A successful save makes the status panel visible, which moves the buttons down
				// by 44 px and grows the form.
				ShowStatus("Settings saved successfully.");
			}
			catch (Exception ex)
			{
				// On failure the status panel is left as it was. A message from an earlier save
				// may still be showing.
				MessageBox.Show("Error saving settings: " + ex.Message,
					"Google Integration", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// This handler and the two below only show fixed text. They read and change no state.
		/// </summary>
		private void AuthTypeHelpButton_Click(object? sender, EventArgs e)
		{
			MessageBox.Show(
				"Service Account: Best for scheduled imports and exports. Uses a Google Cloud service account with a private key. No per-user sign-in required.\r\n\r\n"
				+ "OAuth2: Best for manual imports and exports. Each user signs in with their personal Google account. Requires a Desktop app OAuth2 client.\r\n\r\n"
				+ "Both: Configure both. Scheduled operations use the service account; personal exports use the OAuth2 sign-in.",
				"Which Auth Type Should I Choose?", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void SaHelpButton_Click(object? sender, EventArgs e)
		{
			MessageBox.Show(
				"To get service account credentials:\r\n\r\n"
				+ "1. Go to Google Cloud Console (console.cloud.google.com)\r\n"
				+ "2. Navigate to APIs & Services → Credentials\r\n"
				+ "3. Click Create Credentials → Service Account\r\n"
				+ "4. After creating, click the account → Keys tab → Add Key → JSON\r\n"
				+ "5. Open the downloaded JSON file and copy:\r\n"
				+ "   • client_email  →  Client email\r\n"
				+ "   • private_key   →  Private key\r\n"
				+ "   • project_id    →  Project ID",
				"Service Account Setup", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void OAuthHelpButton_Click(object? sender, EventArgs e)
		{
			MessageBox.Show(
				"To get OAuth2 app credentials:\r\n\r\n"
				+ "1. Go to Google Cloud Console (console.cloud.google.com)\r\n"
				+ "2. Navigate to APIs & Services → Credentials\r\n"
				+ "3. Click Create Credentials → OAuth client ID\r\n"
				+ "4. Select Application type: Desktop app\r\n"
				+ "   (IMPORTANT: must be Desktop app, not Web application)\r\n"
				+ "5. Copy the Client ID and Client Secret into the fields above.",
				"OAuth2 App Setup", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Both console buttons start the same address, so changing one should change the other.
		/// </summary>
		private void SaOpenConsoleButton_Click(object? sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("https://console.cloud.google.com/apis/credentials");
		}

		private void OAuthOpenConsoleButton_Click(object? sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("https://console.cloud.google.com/apis/credentials");
		}

		/// <summary>
		/// StartOAuthFlow must succeed before the sign-in dialog opens; its error text goes
		/// straight to the user.
		/// </summary>
		private void ConnectButton_Click(object? sender, EventArgs e)
		{
			// One handler instance is shared with the sign-in dialog. After the dialog closes, its
			// ErrorMessage and RedirectUri describe that same attempt.
			GoogleOAuthHandler handler = new GoogleOAuthHandler(Program.GlobalVars);
			string sStartError;

			if (!handler.StartOAuthFlow(out sStartError))
			{
				MessageBox.Show(sStartError, "Google Sign-In", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// The dialog is disposed when the block ends, after the result and the handler's
			// fields have been read.
			using (FormGoogleOAuth frm = new FormGoogleOAuth(handler))
			{
				DialogResult result = frm.ShowDialog(this);
				// OK means tokens were stored, so the status is refreshed. Abort shows the
				// handler's error. Any other result, such as cancel, shows nothing.
				if (result == DialogResult.OK)
				{
					MessageBox.Show("Your Google account has been connected.", "Google Sign-In", MessageBoxButtons.OK, MessageBoxIcon.Information);
					UpdatePersonalStatus();
				}
				else if (result == DialogResult.Abort)
				{
					MessageBox.Show(
						"Google sign-in failed: " + handler.ErrorMessage + "\r\n\r\n"
						+ "The Windows desktop app requires an OAuth client of type \"Desktop app\" (not \"Web application\") in Google Cloud Console.\r\n\r\n"
						+ "To fix: go to Google Cloud Console → APIs & Services → Credentials → Create Credentials → OAuth client ID → select \"Desktop app\". "
						+ "Enter the new Client ID and Client Secret in the Google Integration settings.\r\n\r\n"
						+ "Redirect URI used: " + handler.RedirectUri,
						"Google Sign-In", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		/// <summary>
		/// Tokens are cleared only when exactly one user record matches. Otherwise the click does
		/// nothing.
		/// </summary>
		private void ClearButton_Click(object? sender, EventArgs e)
		{
			// No login gives an empty id. That lookup then fails HasOneRecord and the click does
			// nothing.
			string sUserId = Program.GlobalVars.UserLogin != null ? Program.GlobalVars.UserLogin.sUserId : "";
			UserSet us = new UserSet(Program.GlobalVars);
			us.QueryById(sUserId);

			if (us.HasOneRecord())
			{
				// UpdatePersonalStatus runs afterwards, so the label and the Disconnect button
				// reflect the cleared state.
				us.ClearGoogleTokens();
				MessageBox.Show("Your Google account has been disconnected.", "Google Account", MessageBoxButtons.OK, MessageBoxIcon.Information);
				UpdatePersonalStatus();
			}
		}

		/// <summary>
		/// CancelButton is set to this button, so Esc closes the form through the same handler.
		/// </summary>
		private void CloseButton_Click(object? sender, EventArgs e)
		{
			this.Close();
		}
		#region Designer Generated Code
		/// <summary>
		/// This stays null because no designer component uses it. Dispose then only releases the
		/// controls through the base class.
		/// </summary>
		private IContainer? components = null;

		private PictureBox GoogleLogoPictureBox = default!;
		private Label DescriptionLabel = default!;

		private Label AuthTypeLabel = default!;
		private ComboBox AuthTypeComboBox = default!;
		private Button AuthTypeHelpButton = default!;

		private GroupBox SaGroupBox = default!;
		private Label SaDescLabel = default!;
		private Label SaClientEmailLabel = default!;
		private TextBox SaClientEmailTextBox = default!;
		private Label SaPrivateKeyLabel = default!;
		private TextBox SaPrivateKeyTextBox = default!;
		private Label SaProjectIdLabel = default!;
		private TextBox SaProjectIdTextBox = default!;
		private Button SaOpenConsoleButton = default!;
		private Button SaHelpButton = default!;

		private GroupBox OAuthGroupBox = default!;
		private Label OAuthDescLabel = default!;
		private Label OAuthClientIdLabel = default!;
		private TextBox OAuthClientIdTextBox = default!;
		private Label OAuthClientSecretLabel = default!;
		private TextBox OAuthClientSecretTextBox = default!;
		private Label OAuthDesktopClientIdLabel = default!;
		private TextBox OAuthDesktopClientIdTextBox = default!;
		private Label OAuthDesktopClientSecretLabel = default!;
		private TextBox OAuthDesktopClientSecretTextBox = default!;
		private Button OAuthOpenConsoleButton = default!;
		private Button OAuthHelpButton = default!;

		private GroupBox PersonalGroupBox = default!;
		private Label PersonalDescLabel = default!;
		private Label PersonalStatusLabel = default!;
		private Button ConnectButton = default!;
		private Button ClearButton = default!;

		/// <summary>
		/// The panel starts hidden. Only ShowStatus with a non-empty message shows it.
		/// </summary>
		private Panel StatusPanel = default!;
		private Label StatusLabel = default!;

		private Button SaveButton = default!;
		private Button CloseButton = default!;

		/// <summary>
		/// The components container is disposed only when disposing is true. Controls are released
		/// by base.Dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// This sets starting values only. For example, ClientSize 640 and the personal group at
		/// 476 are replaced by UpdateLayout after Load. ClearButton starts disabled until the token
		/// check enables it.
		/// </summary>
		private void InitializeComponent()
		{
			this.GoogleLogoPictureBox = new PictureBox();
			this.DescriptionLabel = new Label();
			this.AuthTypeLabel = new Label();
			this.AuthTypeComboBox = new ComboBox();
			this.AuthTypeHelpButton = new Button();
			this.SaGroupBox = new GroupBox();
			this.SaDescLabel = new Label();
			this.SaClientEmailLabel = new Label();
			this.SaClientEmailTextBox = new TextBox();
			this.SaPrivateKeyLabel = new Label();
			this.SaPrivateKeyTextBox = new TextBox();
			this.SaProjectIdLabel = new Label();
			this.SaProjectIdTextBox = new TextBox();
			this.SaOpenConsoleButton = new Button();
			this.SaHelpButton = new Button();
			this.OAuthGroupBox = new GroupBox();
			this.OAuthDescLabel = new Label();
			this.OAuthClientIdLabel = new Label();
			this.OAuthClientIdTextBox = new TextBox();
			this.OAuthClientSecretLabel = new Label();
			this.OAuthClientSecretTextBox = new TextBox();
			this.OAuthDesktopClientIdLabel = new Label();
			this.OAuthDesktopClientIdTextBox = new TextBox();
			this.OAuthDesktopClientSecretLabel = new Label();
			this.OAuthDesktopClientSecretTextBox = new TextBox();
			this.OAuthOpenConsoleButton = new Button();
			this.OAuthHelpButton = new Button();
			this.PersonalGroupBox = new GroupBox();
			this.PersonalDescLabel = new Label();
			this.PersonalStatusLabel = new Label();
			this.ConnectButton = new Button();
			this.ClearButton = new Button();
			this.StatusPanel = new Panel();
			this.StatusLabel = new Label();
			this.SaveButton = new Button();
			this.CloseButton = new Button();
			((ISupportInitialize)(this.GoogleLogoPictureBox)).BeginInit();
			this.SaGroupBox.SuspendLayout();
			this.OAuthGroupBox.SuspendLayout();
			this.PersonalGroupBox.SuspendLayout();
			this.StatusPanel.SuspendLayout();
			this.SuspendLayout();

			this.GoogleLogoPictureBox.Location = new Point(12, 12);
			this.GoogleLogoPictureBox.Name = "GoogleLogoPictureBox";
			this.GoogleLogoPictureBox.Size = new Size(32, 32);
			this.GoogleLogoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			this.GoogleLogoPictureBox.TabIndex = 0;
			this.GoogleLogoPictureBox.TabStop = false;

			this.DescriptionLabel.Location = new Point(54, 12);
			this.DescriptionLabel.Name = "DescriptionLabel";
			this.DescriptionLabel.Size = new Size(424, 64);
			this.DescriptionLabel.TabIndex = 1;
			this.DescriptionLabel.Text = "Configure Google credentials so FenmeNex can export data to Google Sheets. Private key and client secret are write-only — leave blank to keep the current value.";

			this.AuthTypeLabel.Location = new Point(12, 90);
			this.AuthTypeLabel.Name = "AuthTypeLabel";
			this.AuthTypeLabel.Size = new Size(70, 17);
			this.AuthTypeLabel.TabIndex = 2;
			this.AuthTypeLabel.Text = "Auth type:";
			this.AuthTypeLabel.TextAlign = ContentAlignment.MiddleLeft;

			this.AuthTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.AuthTypeComboBox.FormattingEnabled = true;
			this.AuthTypeComboBox.Items.AddRange(new object[] { "None", "Service Account", "OAuth2", "Both" });
			this.AuthTypeComboBox.Location = new Point(85, 87);
			this.AuthTypeComboBox.Name = "AuthTypeComboBox";
			this.AuthTypeComboBox.Size = new Size(155, 21);
			this.AuthTypeComboBox.TabIndex = 3;
			this.AuthTypeComboBox.SelectedIndexChanged += new EventHandler(AuthTypeComboBox_SelectedIndexChanged);

			this.AuthTypeHelpButton.Location = new Point(248, 85);
			this.AuthTypeHelpButton.Name = "AuthTypeHelpButton";
			this.AuthTypeHelpButton.Size = new Size(230, 23);
			this.AuthTypeHelpButton.TabIndex = 4;
			this.AuthTypeHelpButton.Text = "Which type should I choose?";
			this.AuthTypeHelpButton.UseVisualStyleBackColor = true;
			this.AuthTypeHelpButton.Click += new EventHandler(AuthTypeHelpButton_Click);

			this.SaGroupBox.Controls.Add(this.SaDescLabel);
			this.SaGroupBox.Controls.Add(this.SaClientEmailLabel);
			this.SaGroupBox.Controls.Add(this.SaClientEmailTextBox);
			this.SaGroupBox.Controls.Add(this.SaPrivateKeyLabel);
			this.SaGroupBox.Controls.Add(this.SaPrivateKeyTextBox);
			this.SaGroupBox.Controls.Add(this.SaProjectIdLabel);
			this.SaGroupBox.Controls.Add(this.SaProjectIdTextBox);
			this.SaGroupBox.Controls.Add(this.SaOpenConsoleButton);
			this.SaGroupBox.Controls.Add(this.SaHelpButton);
			this.SaGroupBox.Location = new Point(12, FIRST_GROUP_Y);
			this.SaGroupBox.Name = "SaGroupBox";
			this.SaGroupBox.Size = new Size(466, 190);
			this.SaGroupBox.TabIndex = 5;
			this.SaGroupBox.TabStop = false;
			this.SaGroupBox.Text = "Service Account";

			this.SaDescLabel.ForeColor = SystemColors.GrayText;
			this.SaDescLabel.Location = new Point(8, 20);
			this.SaDescLabel.Name = "SaDescLabel";
			this.SaDescLabel.Size = new Size(450, 15);
			this.SaDescLabel.TabIndex = 0;
			this.SaDescLabel.Text = "Best for scheduled imports and exports";

			this.SaClientEmailLabel.Location = new Point(8, 41);
			this.SaClientEmailLabel.Name = "SaClientEmailLabel";
			this.SaClientEmailLabel.Size = new Size(110, 17);
			this.SaClientEmailLabel.TabIndex = 1;
			this.SaClientEmailLabel.Text = "Client email:";
			this.SaClientEmailLabel.TextAlign = ContentAlignment.MiddleLeft;

			this.SaClientEmailTextBox.Location = new Point(122, 39);
			this.SaClientEmailTextBox.Name = "SaClientEmailTextBox";
			this.SaClientEmailTextBox.Size = new Size(336, 20);
			this.SaClientEmailTextBox.TabIndex = 2;

			this.SaPrivateKeyLabel.Location = new Point(8, 67);
			this.SaPrivateKeyLabel.Name = "SaPrivateKeyLabel";
			this.SaPrivateKeyLabel.Size = new Size(110, 17);
			this.SaPrivateKeyLabel.TabIndex = 3;
			this.SaPrivateKeyLabel.Text = "Private key:";
			this.SaPrivateKeyLabel.TextAlign = ContentAlignment.TopLeft;

			this.SaPrivateKeyTextBox.AcceptsReturn = true;
			this.SaPrivateKeyTextBox.Font = new Font("Courier New", 7.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.SaPrivateKeyTextBox.Location = new Point(122, 65);
			this.SaPrivateKeyTextBox.Multiline = true;
			this.SaPrivateKeyTextBox.Name = "SaPrivateKeyTextBox";
			this.SaPrivateKeyTextBox.ScrollBars = ScrollBars.Vertical;
			this.SaPrivateKeyTextBox.Size = new Size(336, 60);
			this.SaPrivateKeyTextBox.TabIndex = 4;

			this.SaProjectIdLabel.Location = new Point(8, 133);
			this.SaProjectIdLabel.Name = "SaProjectIdLabel";
			this.SaProjectIdLabel.Size = new Size(110, 17);
			this.SaProjectIdLabel.TabIndex = 5;
			this.SaProjectIdLabel.Text = "Project ID:";
			this.SaProjectIdLabel.TextAlign = ContentAlignment.MiddleLeft;

			this.SaProjectIdTextBox.Location = new Point(122, 131);
			this.SaProjectIdTextBox.Name = "SaProjectIdTextBox";
			this.SaProjectIdTextBox.Size = new Size(336, 20);
			this.SaProjectIdTextBox.TabIndex = 6;

			this.SaOpenConsoleButton.Location = new Point(192, 158);
			this.SaOpenConsoleButton.Name = "SaOpenConsoleButton";
			this.SaOpenConsoleButton.Size = new Size(130, 23);
			this.SaOpenConsoleButton.TabIndex = 7;
			this.SaOpenConsoleButton.Text = "Open Google Console";
			this.SaOpenConsoleButton.UseVisualStyleBackColor = true;
			this.SaOpenConsoleButton.Click += new EventHandler(SaOpenConsoleButton_Click);

			this.SaHelpButton.Location = new Point(328, 158);
			this.SaHelpButton.Name = "SaHelpButton";
			this.SaHelpButton.Size = new Size(130, 23);
			this.SaHelpButton.TabIndex = 8;
			this.SaHelpButton.Text = "Where do I find this?";
			this.SaHelpButton.UseVisualStyleBackColor = true;
			this.SaHelpButton.Click += new EventHandler(SaHelpButton_Click);

			this.OAuthGroupBox.Controls.Add(this.OAuthDescLabel);
			this.OAuthGroupBox.Controls.Add(this.OAuthClientIdLabel);
			this.OAuthGroupBox.Controls.Add(this.OAuthClientIdTextBox);
			this.OAuthGroupBox.Controls.Add(this.OAuthClientSecretLabel);
			this.OAuthGroupBox.Controls.Add(this.OAuthClientSecretTextBox);
			this.OAuthGroupBox.Controls.Add(this.OAuthDesktopClientIdLabel);
			this.OAuthGroupBox.Controls.Add(this.OAuthDesktopClientIdTextBox);
			this.OAuthGroupBox.Controls.Add(this.OAuthDesktopClientSecretLabel);
			this.OAuthGroupBox.Controls.Add(this.OAuthDesktopClientSecretTextBox);
			this.OAuthGroupBox.Controls.Add(this.OAuthOpenConsoleButton);
			this.OAuthGroupBox.Controls.Add(this.OAuthHelpButton);
			this.OAuthGroupBox.Location = new Point(12, 318);
			this.OAuthGroupBox.Name = "OAuthGroupBox";
			this.OAuthGroupBox.Size = new Size(466, 174);
			this.OAuthGroupBox.TabIndex = 6;
			this.OAuthGroupBox.TabStop = false;
			this.OAuthGroupBox.Text = "OAuth2 App";

			this.OAuthDescLabel.ForeColor = SystemColors.GrayText;
			this.OAuthDescLabel.Location = new Point(8, 20);
			this.OAuthDescLabel.Name = "OAuthDescLabel";
			this.OAuthDescLabel.Size = new Size(450, 15);
			this.OAuthDescLabel.TabIndex = 0;
			this.OAuthDescLabel.Text = "Best for manual imports and exports";

			this.OAuthClientIdLabel.Location = new Point(8, 41);
			this.OAuthClientIdLabel.Name = "OAuthClientIdLabel";
			this.OAuthClientIdLabel.Size = new Size(110, 17);
			this.OAuthClientIdLabel.TabIndex = 1;
			this.OAuthClientIdLabel.Text = "Web client ID:";
			this.OAuthClientIdLabel.TextAlign = ContentAlignment.MiddleLeft;

			this.OAuthClientIdTextBox.Location = new Point(122, 39);
			this.OAuthClientIdTextBox.Name = "OAuthClientIdTextBox";
			this.OAuthClientIdTextBox.Size = new Size(336, 20);
			this.OAuthClientIdTextBox.TabIndex = 2;

			this.OAuthClientSecretLabel.Location = new Point(8, 67);
			this.OAuthClientSecretLabel.Name = "OAuthClientSecretLabel";
			this.OAuthClientSecretLabel.Size = new Size(110, 17);
			this.OAuthClientSecretLabel.TabIndex = 3;
			this.OAuthClientSecretLabel.Text = "Web secret:";
			this.OAuthClientSecretLabel.TextAlign = ContentAlignment.MiddleLeft;

			this.OAuthClientSecretTextBox.Location = new Point(122, 65);
			this.OAuthClientSecretTextBox.Name = "OAuthClientSecretTextBox";
			this.OAuthClientSecretTextBox.PasswordChar = '*';
			this.OAuthClientSecretTextBox.Size = new Size(336, 20);
			this.OAuthClientSecretTextBox.TabIndex = 4;

			this.OAuthDesktopClientIdLabel.Location = new Point(8, 93);
			this.OAuthDesktopClientIdLabel.Name = "OAuthDesktopClientIdLabel";
			this.OAuthDesktopClientIdLabel.Size = new Size(110, 17);
			this.OAuthDesktopClientIdLabel.TabIndex = 5;
			this.OAuthDesktopClientIdLabel.Text = "Desktop client ID:";
			this.OAuthDesktopClientIdLabel.TextAlign = ContentAlignment.MiddleLeft;

			this.OAuthDesktopClientIdTextBox.Location = new Point(122, 91);
			this.OAuthDesktopClientIdTextBox.Name = "OAuthDesktopClientIdTextBox";
			this.OAuthDesktopClientIdTextBox.Size = new Size(336, 20);
			this.OAuthDesktopClientIdTextBox.TabIndex = 6;

			this.OAuthDesktopClientSecretLabel.Location = new Point(8, 119);
			this.OAuthDesktopClientSecretLabel.Name = "OAuthDesktopClientSecretLabel";
			this.OAuthDesktopClientSecretLabel.Size = new Size(110, 17);
			this.OAuthDesktopClientSecretLabel.TabIndex = 7;
			this.OAuthDesktopClientSecretLabel.Text = "Desktop secret:";
			this.OAuthDesktopClientSecretLabel.TextAlign = ContentAlignment.MiddleLeft;

			this.OAuthDesktopClientSecretTextBox.Location = new Point(122, 117);
			this.OAuthDesktopClientSecretTextBox.Name = "OAuthDesktopClientSecretTextBox";
			this.OAuthDesktopClientSecretTextBox.PasswordChar = '*';
			this.OAuthDesktopClientSecretTextBox.Size = new Size(336, 20);
			this.OAuthDesktopClientSecretTextBox.TabIndex = 8;

			this.OAuthOpenConsoleButton.Location = new Point(192, 143);
			this.OAuthOpenConsoleButton.Name = "OAuthOpenConsoleButton";
			this.OAuthOpenConsoleButton.Size = new Size(130, 23);
			this.OAuthOpenConsoleButton.TabIndex = 6;
			this.OAuthOpenConsoleButton.Text = "Open Google Console";
			this.OAuthOpenConsoleButton.UseVisualStyleBackColor = true;
			this.OAuthOpenConsoleButton.Click += new EventHandler(OAuthOpenConsoleButton_Click);

			this.OAuthHelpButton.Location = new Point(328, 143);
			this.OAuthHelpButton.Name = "OAuthHelpButton";
			this.OAuthHelpButton.Size = new Size(130, 23);
			this.OAuthHelpButton.TabIndex = 7;
			this.OAuthHelpButton.Text = "Where do I find this?";
			this.OAuthHelpButton.UseVisualStyleBackColor = true;
			this.OAuthHelpButton.Click += new EventHandler(OAuthHelpButton_Click);

			this.PersonalGroupBox.Controls.Add(this.PersonalDescLabel);
			this.PersonalGroupBox.Controls.Add(this.PersonalStatusLabel);
			this.PersonalGroupBox.Controls.Add(this.ConnectButton);
			this.PersonalGroupBox.Controls.Add(this.ClearButton);
			this.PersonalGroupBox.Location = new Point(12, 476);
			this.PersonalGroupBox.Name = "PersonalGroupBox";
			this.PersonalGroupBox.Size = new Size(466, 110);
			this.PersonalGroupBox.TabIndex = 7;
			this.PersonalGroupBox.TabStop = false;
			this.PersonalGroupBox.Text = "Personal Google Account";

			this.PersonalDescLabel.ForeColor = SystemColors.GrayText;
			this.PersonalDescLabel.Location = new Point(8, 20);
			this.PersonalDescLabel.Name = "PersonalDescLabel";
			this.PersonalDescLabel.Size = new Size(450, 34);
			this.PersonalDescLabel.TabIndex = 0;
			this.PersonalDescLabel.Text = "Connect your personal Google account so exports go directly into your own Drive. Requires OAuth2 app credentials to be saved first.";

			this.PersonalStatusLabel.Location = new Point(8, 58);
			this.PersonalStatusLabel.Name = "PersonalStatusLabel";
			this.PersonalStatusLabel.Size = new Size(450, 17);
			this.PersonalStatusLabel.TabIndex = 1;
			this.PersonalStatusLabel.Text = "Status: Checking...";

			this.ConnectButton.Location = new Point(8, 80);
			this.ConnectButton.Name = "ConnectButton";
			this.ConnectButton.Size = new Size(214, 23);
			this.ConnectButton.TabIndex = 2;
			this.ConnectButton.Text = "Connect Google Account";
			this.ConnectButton.UseVisualStyleBackColor = true;
			this.ConnectButton.Click += new EventHandler(ConnectButton_Click);

			this.ClearButton.Enabled = false;
			this.ClearButton.Location = new Point(228, 80);
			this.ClearButton.Name = "ClearButton";
			this.ClearButton.Size = new Size(230, 23);
			this.ClearButton.TabIndex = 3;
			this.ClearButton.Text = "Disconnect";
			this.ClearButton.UseVisualStyleBackColor = true;
			this.ClearButton.Click += new EventHandler(ClearButton_Click);

			this.StatusPanel.BorderStyle = BorderStyle.FixedSingle;
			this.StatusPanel.Controls.Add(this.StatusLabel);
			this.StatusPanel.Location = new Point(12, 594);
			this.StatusPanel.Name = "StatusPanel";
			this.StatusPanel.Padding = new Padding(8, 4, 8, 4);
			this.StatusPanel.Size = new Size(466, 36);
			this.StatusPanel.TabIndex = 8;
			this.StatusPanel.Visible = false;

			this.StatusLabel.Dock = DockStyle.Fill;
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.TabIndex = 0;
			this.StatusLabel.TextAlign = ContentAlignment.MiddleLeft;

			this.SaveButton.Location = new Point(101, 594);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Size = new Size(140, 25);
			this.SaveButton.TabIndex = 9;
			this.SaveButton.Text = "Save";
			this.SaveButton.UseVisualStyleBackColor = true;
			this.SaveButton.Click += new EventHandler(SaveButton_Click);

			this.CloseButton.Location = new Point(249, 594);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new Size(140, 25);
			this.CloseButton.TabIndex = 10;
			this.CloseButton.Text = "Close";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new EventHandler(CloseButton_Click);

			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = CloseButton;
			this.ClientSize = new Size(490, 640);
			this.Controls.Add(this.CloseButton);
			this.Controls.Add(this.SaveButton);
			this.Controls.Add(this.StatusPanel);
			this.Controls.Add(this.PersonalGroupBox);
			this.Controls.Add(this.OAuthGroupBox);
			this.Controls.Add(this.SaGroupBox);
			this.Controls.Add(this.AuthTypeHelpButton);
			this.Controls.Add(this.AuthTypeComboBox);
			this.Controls.Add(this.AuthTypeLabel);
			this.Controls.Add(this.DescriptionLabel);
			this.Controls.Add(this.GoogleLogoPictureBox);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormGoogleIntegration";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Google Integration";
			this.Load += new EventHandler(FormGoogleIntegration_Load);

			((ISupportInitialize)(this.GoogleLogoPictureBox)).EndInit();
			this.SaGroupBox.ResumeLayout(false);
			this.SaGroupBox.PerformLayout();
			this.OAuthGroupBox.ResumeLayout(false);
			this.OAuthGroupBox.PerformLayout();
			this.PersonalGroupBox.ResumeLayout(false);
			this.StatusPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
