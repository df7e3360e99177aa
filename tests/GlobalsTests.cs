using System.Collections.Generic;
using cysafen;
using Xunit;

public class GlobalsTests
	{
	[Fact]
	public void JsonParsesNestedValuesAndRoundTrips()
		{
		var d = Globals.ParseJSON("{\"Tabs\":[{\"Name\":\"Home\"},2],\"SelectedTabIndex\":\"1\",\"Pi\":3.5,\"On\":true,\"None\":null}");
		var Tabs = Assert.IsType<List<object>>(d["Tabs"]);
		Assert.Equal("Home", Assert.IsType<Dictionary<string, object>>(Tabs[0])["Name"]);
		Assert.Equal(2L, Tabs[1]);
		Assert.Equal("1", d["SelectedTabIndex"]);
		Assert.Equal(3.5, d["Pi"]);
		Assert.Equal(true, d["On"]);
		Assert.Null(d["None"]);
		// Not JSON, or not an object: an empty dictionary, never null
		Assert.Empty(Globals.ParseJSON("not json"));
		Assert.Empty(Globals.ParseJSON(null));

		var Back = Globals.ParseJSON(Globals.ToJson(new Dictionary<string, object> { { "Name", "Task \"A\"" }, { "Percent", 40 } }));
		Assert.Equal("Task \"A\"", Back["Name"]);
		Assert.Equal(40, Globals.StringToLong(Back["Percent"]));
		}

	[Fact]
	public void FieldsSplitOnSeparatorsOutsideQuotesAndJoinBack()
		{
		Assert.Equal(new[] { "a", "b, c", "say \"hi\"", "" }, Globals.SplitFields("a,\"b, c\",\"say \"\"hi\"\"\",", ','));
		Assert.Equal(new[] { "x,y", "z" }, Globals.SplitFields("x,y\tz", '\t'));
		Assert.Empty(Globals.SplitFields("", ','));
		string[] Row = { "plain", "with, comma", "q\"uote" };
		Assert.Equal(Row, Globals.SplitFields(Globals.ArrayToCsv(Row), ','));
		}

	[Fact]
	public void StringToListSplitsAndKeepsEmptyItems()
		{
		Assert.Equal(new List<string> { "a", "", "b" }, Globals.StringToList("a,,b"));
		Assert.Equal(new List<string> { "a b", "c" }, Globals.StringToList("a b;c", ';'));
		Assert.Empty(Globals.StringToList(null));
		}

	[Fact]
	public void AmountAfterPoundEntityParsesInEachGlobalsCopy()
		{
		foreach (System.Type T in new[] { typeof(Globals), typeof(radata.RaData).Assembly.GetType("radata.Globals"), typeof(wipdata.WipData).Assembly.GetType("wipdata.Globals"),
			typeof(bcdata.BcData).Assembly.GetType("bcdata.Globals"), typeof(st.Form1).Assembly.GetType("st.Globals") })
			{
			object[] Args = { "&#163;12.50", 0.0, ".", "," };
			Assert.True((bool)T.GetMethod("StringToDouble", new[] { typeof(string), typeof(double).MakeByRefType(), typeof(string), typeof(string) }).Invoke(null, Args), T.FullName);
			Assert.Equal(12.5, Args[1]);
			}
		}
	[Fact]
	public void StoredSecretsDecryptToWhatWasEncrypted()
		{
		// Passwords (WkgpBitmask): EncryptText's output is read back by DecryptText, either key
		foreach (int nKey in new[] { 0, 1 })
			{
			string sStored = Globals.EncryptText(nKey, "Pa$$ w0rd!"), sPlain = "";
			Assert.NotEqual("Pa$$ w0rd!", sStored.Substring(0, sStored.Length - 1));
			Assert.Equal(nKey, Globals.DecryptText(ref sStored, ref sPlain));
			Assert.Equal("Pa$$ w0rd!", sPlain);
			}
		// Integration keys: the pass phrase must match; an empty one means the default one
		string sCipher = Globals.Encrypt("token-123", "key A");
		Assert.Equal("token-123", Globals.Decrypt(sCipher, "key A"));
		Assert.Equal("", Globals.Decrypt(sCipher, "key B"));
		Assert.Equal("realm", Globals.Decrypt(Globals.Encrypt("realm", "<encryption-key>"), ""));
		}
	
	[Fact]
	public void SqlDatesAreIsoLiteralsAndHashesForAccess()
		{
		GlobalVars gv = new GlobalVars();
		var When = new System.DateTime(2024, 3, 5, 14, 7, 9);
		Assert.Equal("'2024-03-05'", Globals.BuildSQLQueryDateString(gv, When));
		Assert.Equal("'2024-03-05 14:07:09'", Globals.BuildSQLQueryDateTimeString(gv, When, false));
		gv.bMsAccess = true;
		Assert.Equal("#2024-03-05#", Globals.BuildSQLQueryDateString(gv, When, true));
		}
}
