using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using cysafen;
using Xunit;

namespace Tests
{
    public class MoneyTests
    {
        private static GlobalVars LoggedIn(TestDatabase Db)
        {
            UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
            Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sError), sError);
            Db.Gv.UserLogin = Login;
            return Db.Gv;
        }

        private static string AddItem(GlobalVars Gv, string sName, double dInStock, double dReorderAt, bool bActive = true)
        {
            InventorySet Item = new InventorySet(Gv);
            string sId = Item.CreateRecord();
            Item.SetValue("Name", sName);
            Item.SetValue("QtyInStock", dInStock.ToString());
            Item.SetValue("QtyWhenToReorder", dReorderAt.ToString());
            Item.SetValue("Active", bActive ? "1" : "0");
            Item.Update();
            return sId;
        }

        private static void AddBomLine(GlobalVars Gv, string sParentId, string sChildId, double dQty, int nOrder)
        {
            InventoryBomItemSet Line = new InventoryBomItemSet(Gv);
            Line.CreateRecord();
            Line.SetValue("InventoryID", sParentId);
            Line.SetValue("InvItemID", sChildId);
            Line.SetValue("Qty", dQty.ToString());
            Line.SetValue("Order", nOrder.ToString());
            Line.Update();
        }

        [Fact]
        public void BillOfMaterialsExplodesIntoPartsAndQuantities()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                GlobalVars Gv = LoggedIn(Db);
                string sBike = AddItem(Gv, "Bike", 0, 0);
                string sWheel = AddItem(Gv, "Wheel", 0, 0);
                string sSpoke = AddItem(Gv, "Spoke", 100, 0);
                string sRim = AddItem(Gv, "Rim", 10, 0);
                string sFrame = AddItem(Gv, "Frame", 1, 0);
                AddBomLine(Gv, sBike, sWheel, 2, 1);
                AddBomLine(Gv, sBike, sFrame, 1, 2);
                AddBomLine(Gv, sWheel, sSpoke, 32, 1);
                AddBomLine(Gv, sWheel, sRim, 1, 2);

                InventoryBomExplosion Bom = new InventoryBomExplosion(Gv);
                InventoryBomNode Root = Bom.Explode(sBike);
                Assert.True(Root.IsBom);
                Assert.Equal(new[] { "Wheel", "Frame" }, Root.Children.ConvertAll(c => c.Name));
                Assert.Equal(64, Root.Children[0].Children[0].QtyExtended, 6);

                // three bikes: parts only, quantities multiplied down the tree, short where stock is low
                var Parts = Bom.Flatten(Root, 3).ConvertAll(p => p.Name + " " + p.QtyNeeded + " " + p.Shortfall);
                Assert.Equal(new[] { "Spoke 192 92", "Rim 6 0", "Frame 3 2" }, Parts);
            }
        }

        [Fact]
        public void APartUsedTwiceInOneBillOfMaterialsIsNoLoop()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                GlobalVars Gv = LoggedIn(Db);
                string sBike = AddItem(Gv, "Bike", 0, 0);
                string sWheel = AddItem(Gv, "Wheel", 0, 0);
                string sBolt = AddItem(Gv, "Bolt", 0, 0);
                AddBomLine(Gv, sBike, sWheel, 2, 1);
                AddBomLine(Gv, sWheel, sBolt, 4, 1);

                // The bike also takes bolts of its own: Bike -> Bolt beside Bike -> Wheel -> Bolt.
                string sError;
                Assert.True(new InventorySet(Gv).AddInventoryItemToBom("Bolt", sBolt, sBike, out sError), sError);
                Assert.Equal(1, new InventoryBomItemSet(Gv).QueryByInventoryItemId(sBike, sBolt));
            }
        }

        [Fact]
        public void LowStockListsActiveItemsAtOrBelowTheirReorderLevelMostStarvedFirst()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                GlobalVars Gv = LoggedIn(Db);
                AddItem(Gv, "Washers", 8, 10);
                AddItem(Gv, "Bolts", 0, 10);
                AddItem(Gv, "Nuts", 4, 10);
                AddItem(Gv, "Gears", 50, 10);
                AddItem(Gv, "Unwatched", 0, 0);
                AddItem(Gv, "Archived", 0, 10, false);

                string sJson = new BaseDataSet(Gv).BuildLowStockJson(new RecordsetGridDisplayOptions(Gv));
                int nBolts = sJson.IndexOf("\"Bolts\""), nNuts = sJson.IndexOf("\"Nuts\""), nWashers = sJson.IndexOf("\"Washers\"");
                Assert.True(nBolts >= 0 && nBolts < nNuts && nNuts < nWashers, sJson);
                Assert.DoesNotContain("Gears", sJson);
                Assert.DoesNotContain("Unwatched", sJson);
                Assert.DoesNotContain("Archived", sJson);
                Assert.Equal(LowStockItem.LEVEL_OUT, LowStockItem.Classify(0, 10, out int nPercent));
                Assert.Contains("\"Level\":\"low\"", sJson);
                Assert.Contains("\"Level\":\"near\"", sJson);
            }
        }

        [Fact]
        public void Code39AndQrCodeImagesAreDrawn()
        {
            using (Bitmap Bars = new Bitmap(new MemoryStream(Code39Generator.Encode("AB-12", 2, 3, 10, 80, false))))
            {
                // *AB-12*: 7 symbols of 3 wide and 6 narrow elements, narrow gaps between them,
                // 10 narrow modules of quiet zone each side
                Assert.Equal((7 * (3 * 3 + 6) + 6 + 20) * 2, Bars.Width);
                Assert.Equal(Color.White.ToArgb(), Bars.GetPixel(0, 40).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), Bars.GetPixel(20, 40).ToArgb());
            }
            Assert.Throws<ArgumentException>(() => Code39Generator.Encode("a*b"));

            using (Bitmap Qr = new Bitmap(new MemoryStream(QrCodeGenerator.Encode("https://example.com/item/42", QrErrorCorrectionLevel.M, 8, 4))))
            {
                // version 3 (29 modules) plus 4 quiet modules each side, 8 pixels a module
                Assert.Equal((29 + 8) * 8, Qr.Width);
                Assert.Equal(Qr.Width, Qr.Height);
                Assert.Equal(Color.White.ToArgb(), Qr.GetPixel(31, 31).ToArgb());
                // the top-left finder pattern starts right after the quiet zone
                Assert.Equal(Color.Black.ToArgb(), Qr.GetPixel(32, 32).ToArgb());
            }
        }

        [Fact]
        public void AttachmentIsStoredAndReadBack()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                GlobalVars Gv = LoggedIn(Db);
                byte[] Data = { 0, 1, 2, 250, 255, 10, 13 };
                string sId = new AttachmentSet(Gv).CreateNewAttachmentRecord("notes.bin", Data, "Clients", "C1");
                byte[] Back = new AttachmentSet(Gv).GetAttachmentFileBytes(sId, out string sFileName);
                Assert.Equal(Data, Back);
                Assert.Equal("notes.bin", sFileName);
                Assert.Null(new AttachmentSet(Gv).GetAttachmentFileBytes("no-such-id", out sFileName));
            }
        }

        [Fact]
        public void InvoiceTotalsAClientsBillableTimeAtTheBillingRateAndItsExpenses()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                GlobalVars Gv = LoggedIn(Db);
                string sUserId = Gv.UserLogin.sUserId;
                ClientSet Client = new ClientSet(Gv);
                string sClientId = Client.CreateRecord();
                Client.SetName("Acme");
                Client.Update();
                ProjectSet Project = new ProjectSet(Gv);
                string sProjectId = Project.CreateRecord();
                Project.SetName("Website");
                Project.SetValue("BillingType", "1"); // the employee's rate on this project
                Project.Update();
                BillingRateSet Rate = new BillingRateSet(Gv);
                Rate.CreateRecord();
                Rate.SetValue("ProjectID", sProjectId);
                Rate.SetValue("UserID", sUserId);
                Rate.SetValue("ClientRate", "100");
                Rate.SetValue("SalaryRate", "40");
                Rate.Update();

                DateTime Day = new DateTime(2024, 5, 6);
                foreach (bool bBillable in new[] { true, false })
                {
                    TaskSet Timelog = new TaskSet(Gv);
                    Timelog.CreateRecord();
                    Timelog.SetValue("UserID", sUserId);
                    Timelog.SetValue("ProjectID", sProjectId);
                    Timelog.SetValue("ClientID", sClientId);
                    Timelog.SetValue("StartTime", Day.AddHours(9).ToString());
                    Timelog.SetValue("EndTime", Day.AddHours(10.5).ToString());
                    Timelog.SetValue("Duration", "5400");
                    Timelog.SetValue("Billable", bBillable ? "1" : "0");
                    Timelog.UpdateCostValues();
                    Timelog.Update();
                }
                ExpenseSet Expense = new ExpenseSet(Gv);
                Expense.CreateRecord();
                Expense.SetValue("UserUID", sUserId);
                Expense.SetValue("ClientUID", sClientId);
                Expense.SetValue("StartDate", Day.ToShortDateString());
                Expense.SetValue("Amount", "42.5");
                Expense.Update();

                // 1.5 billable hours at 100, the non-billable 1.5 hours at nothing, plus 42.50
                InvoiceSet Invoice = new InvoiceSet(Gv);
                Invoice.CreateRecord();
                Invoice.SetClientIdUpdate(sClientId);
                Invoice.SetStartDateUpdate(Day.AddDays(-1));
                Invoice.SetEndDateUpdate(Day.AddDays(1));
                Assert.Equal(192.5, Invoice.GetSubtotal(), 2);
                Assert.Equal(3, Invoice.QueryTotalInvoiceHours(), 3);
            }
        }

        [Fact]
        public void ExpenseGridFiltersByCategory()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                GlobalVars Gv = LoggedIn(Db);
                CategorySet Category = new CategorySet(Gv);
                string sCategoryId = Category.CreateRecord();
                Category.SetName("Travel");
                Category.Update();
                foreach (string sDesc in new[] { "Flight", "Lunch" })
                {
                    ExpenseSet Expense = new ExpenseSet(Gv);
                    Expense.CreateRecord();
                    Expense.SetValue("UserUID", Gv.UserLogin.sUserId);
                    Expense.SetValue("Description", sDesc);
                    Expense.SetValue("StartDate", DateTime.Today.ToShortDateString());
                    if (sDesc == "Flight")
                        Expense.SetValue("CategoryID", sCategoryId);
                    Expense.Update();
                }

                var Options = new RecordsetGridDisplayOptions(Gv);
                Options.bGroupRecords = false;
                Options.SetFilterValue("Categories", sCategoryId);
                ExpenseSet Expenses = new ExpenseSet(Gv);
                Options.Columns = Expenses.InitializeGridColumns(Options);
                var Names = new List<string>();
                foreach (System.Data.DataRow Row in Expenses.BuildGridDataTable(Options, out string sSql).Rows)
                    Names.Add(Row[BaseDataSet.COL_NAME].ToString());
                Assert.Equal(new[] { "Flight" }, Names);
            }
        }

        [Fact]
        public void DuplicatedTemplateIsTheCopy()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                GlobalVars Gv = LoggedIn(Db);
                ExpenseTemplateSet Template = new ExpenseTemplateSet(Gv);
                string sTemplateId = Template.CreateRecord();
                Template.SetName("Parking");
                Template.SetValue("Payee", "City garage");
                Template.Update();

                BaseDataSet Copy = Template.Duplicate();
                Assert.IsType<ExpenseTemplateSet>(Copy);
                Assert.NotEqual(sTemplateId, Copy.GetGUID());
                Assert.Equal("City garage", Copy.GetValue("Payee"));
            }
        }

        [Fact]
        public void ExpenseIsCreatedFromATemplate()
        {
            using (TestDatabase Db = new TestDatabase())
            {
                GlobalVars Gv = LoggedIn(Db);
                ExpenseTemplateSet Template = new ExpenseTemplateSet(Gv);
                string sTemplateId = Template.CreateRecord();
                Template.SetName("Parking");
                Template.SetValue("Payee", "City garage");
                Template.SetValue("Amount", "12.75");
                Template.SetValue("Billable", "1");
                Template.Update();

                ExpenseSet Made = Template.CreateNewExpenseRecordFromTemplate(null);
                ExpenseSet Expense = new ExpenseSet(Gv);
                Assert.Equal(1, Expense.QueryById(Made.GetValue("GUID")));
                Assert.Equal(sTemplateId, Expense.GetValue("TemplateID"));
                Assert.Equal(Gv.UserLogin.sUserId, Expense.GetValue("UserUID"));
                Assert.Equal("City garage", Expense.GetValue("Payee"));
                Assert.Equal(12.75, Expense.GetValueAsDouble("Amount"), 2);
                Assert.Equal(DateTime.Today, Globals.StringToDateTime(Expense.GetValue("StartDate")).Date);
            }
        }
    }
}
