using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
   // Picks the favourite records of a filter type (Projects): the active records
   // with a check box each. sRecordIds is the comma separated list of their ids,
   // read on open and written on OK.
   public class FormFilterFavorites : Form
   {
      public string sFilterType = "Projects";
      public string sRecordIds = "";

      private readonly CheckedListBox List = new CheckedListBox() {Dock = DockStyle.Fill, CheckOnClick = true};
      private readonly List<string> Ids = new List<string>();

      public FormFilterFavorites()
      {
         Text = "Favorites";
         StartPosition = FormStartPosition.CenterParent;
         Size = new Size(420, 500);
         FlowLayoutPanel Buttons = new FlowLayoutPanel() {Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft};
         Button Cancel = new Button() {Text = "Cancel", DialogResult = DialogResult.Cancel};
         Button Ok = new Button() {Text = "OK", DialogResult = DialogResult.OK};
         Ok.Click += delegate { sRecordIds = String.Join(",", List.CheckedIndices.Cast<int>().Select(i => Ids[i])); };
         Buttons.Controls.Add(Cancel);
         Buttons.Controls.Add(Ok);
         Controls.Add(List);
         Controls.Add(Buttons);
         AcceptButton = Ok;
         CancelButton = Cancel;
         Load += FormFilterFavorites_Load;
      }

      private void FormFilterFavorites_Load(object sender, EventArgs e)
      {
         Text = "Favorite " + sFilterType;
         ProjectSet Set = new ProjectSet(Program.GlobalVars);
         Set.sDbOrderBy = "[Projects].[Name]";
         Set.QueryActive();
         List<string> Chosen = (sRecordIds ?? "").Split(',').Select(s => s.Trim()).ToList();
         foreach (string sId in Set.GetAllRecordIds())
         {
            Ids.Add(sId);
            List.Items.Add(Set.GetValue(sId, "Name"), Chosen.Contains(sId));
         }
      }
   }
}
