using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using cysafen;

namespace st
{
	/// <summary>Drop-down editor of a property group: a property grid over the group's record.</summary>
	public class UIPropertyGridDropdownTypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			RecordSetPropertyGroup Group = value as RecordSetPropertyGroup;
			if (EditorService == null || Group == null || Group.RecordSet == null)
				return value;
			PropertyGrid Grid = new PropertyGrid();
			Grid.ToolbarVisible = false;
			Grid.HelpVisible = false;
			Grid.Size = new Size(400, 300);
			Grid.SelectedObject = Group.Wrapper != null ? Group.Wrapper : new RecordSetObjectWrapper(Group.RecordSet);
			EditorService.DropDownControl(Grid);
			return value;
		}
	}

	/// <summary>Opens the task links dialog of the task whose predecessors or successors are edited.</summary>
	public class UITaskLinkTypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			TaskLinkDetails Details = value as TaskLinkDetails;
			if (Details == null || Details.ProjectTaskSet == null)
				return value;
			using (FormTaskLinks Form = new FormTaskLinks(Details.ProjectTaskSet))
				Form.ShowDialog();
			return value;
		}
	}

	/// <summary>Edits the custom templates text (one template a line) in a dialog.</summary>
	public class CustomTemplatesEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			CustomTemplatesProperty Templates = value as CustomTemplatesProperty;
			string sText = Templates != null ? Templates.GetValue() : (value == null ? "" : value.ToString());
			using (Form Form = new Form())
			{
				Form.Text = "Custom Templates";
				Form.Size = new Size(500, 400);
				Form.StartPosition = FormStartPosition.CenterParent;
				TextBox Box = new TextBox { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = sText ?? "" };
				Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
				Form.Controls.Add(Box);
				Form.Controls.Add(OkButton);
				if (Form.ShowDialog() != DialogResult.OK)
					return value;
				return Box.Text;
			}
		}
	}

	/// <summary>Drop-down editor of an item's bill of materials (InventoryBomUserControl).</summary>
	public class InventoryBomEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			InventoryBomProperty Bom = value as InventoryBomProperty;
			if (EditorService == null || Bom == null || Bom.Recordset == null)
				return value;
			InventoryBomUserControl Control = new InventoryBomUserControl();
			Control.Size = new Size(600, 400);
			Control.sInventoryId = Bom.Recordset.GetGUID();
			Control.Rebuild();
			EditorService.DropDownControl(Control);
			return value;
		}
	}

	/// <summary>Drop-down editor of an item's stock locations (InventoryLocationsUserControl).</summary>
	public class InventoryLocationsEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			InventoryLocationsProperty Locations = value as InventoryLocationsProperty;
			if (EditorService == null || Locations == null || Locations.Recordset == null)
				return value;
			InventoryLocationsUserControl Control = new InventoryLocationsUserControl();
			Control.Size = new Size(600, 400);
			Control.sInventoryId = Locations.Recordset.GetGUID();
			Control.Rebuild();
			EditorService.DropDownControl(Control);
			return value;
		}
	}

	/// <summary>Picks a file to open; the chosen path becomes the value.</summary>
	public class OpenFileDialogEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			using (OpenFileDialog Dialog = new OpenFileDialog())
			{
				Dialog.FileName = value == null ? "" : value.ToString();
				Dialog.CheckFileExists = false;
				return Dialog.ShowDialog() == DialogResult.OK ? Dialog.FileName : value;
			}
		}
	}

	/// <summary>Picks a file to save to; the chosen path becomes the value.</summary>
	public class SaveFileDialogEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			using (SaveFileDialog Dialog = new SaveFileDialog())
			{
				Dialog.FileName = value == null ? "" : value.ToString();
				return Dialog.ShowDialog() == DialogResult.OK ? Dialog.FileName : value;
			}
		}
	}

	/// <summary>Picks a folder; the chosen path becomes the value.</summary>
	public class SelectFolderDialogEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			using (FolderBrowserDialog Dialog = new FolderBrowserDialog())
			{
				Dialog.SelectedPath = value == null ? "" : value.ToString();
				return Dialog.ShowDialog() == DialogResult.OK ? Dialog.SelectedPath : value;
			}
		}
	}

	/// <summary>Drop-down up/down box for a number.</summary>
	public class UpDownValueEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (EditorService == null)
				return value;
			NumericUpDown UpDown = new NumericUpDown();
			UpDown.Minimum = decimal.MinValue;
			UpDown.Maximum = decimal.MaxValue;
			UpDown.DecimalPlaces = 2;
			decimal dValue;
			if (value != null && decimal.TryParse(value.ToString(), out dValue))
				UpDown.Value = dValue;
			EditorService.DropDownControl(UpDown);
			return UpDown.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
		}
	}

	/// <summary>Drop-down editor of a document that is saved and then edited (SaveAndEditDocumentUserControl).</summary>
	public class SaveAndEditDocumentEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			SaveAndEditDocumentProperty Document = value as SaveAndEditDocumentProperty;
			if (EditorService == null || Document == null)
				return value;
			SaveAndEditDocumentUserControl Control = new SaveAndEditDocumentUserControl();
			Control.SaveAndEditDocumentProperty = Document;
			Control.Rebuild();
			EditorService.DropDownControl(Control);
			return Document;
		}
	}

	/// <summary>Edits a user's Active Directory sign-in (user, password, LDAP path) and tests it.</summary>
	public class ActiveDirectoryEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			ActiveDirectoryProperty Ad = value as ActiveDirectoryProperty;
			if (Ad == null)
				return value;
			using (Form Form = new Form())
			{
				Form.Text = "Active Directory";
				Form.FormBorderStyle = FormBorderStyle.FixedDialog;
				Form.StartPosition = FormStartPosition.CenterParent;
				Form.ClientSize = new Size(420, 190);
				TextBox UserBox = AddField(Form, "User:", Ad.sUsername, 12);
				TextBox PasswordBox = AddField(Form, "Password:", Ad.sPassword, 42);
				PasswordBox.UseSystemPasswordChar = true;
				TextBox LdapBox = AddField(Form, "LDAP:", Ad.sLdap, 72);
				Label ResultLabel = new Label { Location = new Point(12, 104), Size = new Size(396, 36), Text = Ad.sTestResults };
				Form.Controls.Add(ResultLabel);
				Button TestButton = new Button { Text = "Test", Location = new Point(12, 150) };
				TestButton.Click += (s, e) =>
				{
					ActiveDirectoryProperty Test = new ActiveDirectoryProperty(UserBox.Text, PasswordBox.Text, LdapBox.Text);
					Test.TestADAuthentication();
					ResultLabel.Text = Test.sTestResults;
				};
				Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(240, 150) };
				Button CancelEditButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(330, 150) };
				Form.Controls.Add(TestButton);
				Form.Controls.Add(OkButton);
				Form.Controls.Add(CancelEditButton);
				Form.AcceptButton = OkButton;
				Form.CancelButton = CancelEditButton;
				if (Form.ShowDialog() != DialogResult.OK)
					return value;
				Ad.sUsername = UserBox.Text;
				Ad.sPassword = PasswordBox.Text;
				Ad.sLdap = LdapBox.Text;
				return Ad;
			}
		}

		static TextBox AddField(Form Form, string sLabel, string sValue, int nTop)
		{
			Form.Controls.Add(new Label { Text = sLabel, Location = new Point(12, nTop + 3), AutoSize = true });
			TextBox Box = new TextBox { Text = sValue ?? "", Location = new Point(90, nTop), Width = 318 };
			Form.Controls.Add(Box);
			return Box;
		}
	}

	/// <summary>Drop-down editor of a report's styles (RptStyleEditorUserControl).</summary>
	public class RptSyleEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			rptdata.RptStylesProperty Styles = value as rptdata.RptStylesProperty;
			if (EditorService == null || Styles == null)
				return value;
			RptStyleEditorUserControl Control = new RptStyleEditorUserControl();
			Control.RptStylesProperty = Styles;
			Control.editorService = EditorService;
			Control.Rebuild();
			EditorService.DropDownControl(Control);
			return Styles;
		}
	}

	/// <summary>Drop-down editor of billing date ranges (BillingDateRangesEditorUserControl).</summary>
	public class BillingDateRangeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			BillingDateRangesProperty Ranges = value as BillingDateRangesProperty;
			if (EditorService == null || Ranges == null)
				return value;
			BillingDateRangesEditorUserControl Control = new BillingDateRangesEditorUserControl();
			Control.BillingDateRangesProperty = Ranges;
			Control.editorService = EditorService;
			Control.Rebuild();
			EditorService.DropDownControl(Control);
			return Ranges;
		}
	}

	/// <summary>A "click here" property: the edit button runs the property's callback.</summary>
	public class CallbackPropertyEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			CallbackProperty Callback = value as CallbackProperty;
			if (Callback != null && Callback.callback != null)
				Callback.callback(Callback.sender, Callback.callbackparams);
			return value;
		}
	}
}
