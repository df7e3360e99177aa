// Stand-in for Google.Apis.Sheets.v4's SheetsService (Google Sheets API v4 client), written from the
// program's calls: Spreadsheets.Create/Get/BatchUpdate and Spreadsheets.Values.Get/Update/Clear, each
// request run by Execute(). No Google server is reached: every spreadsheet is a JSON file in the folder
// named by FENMENEX_SHEETS_DIR (default ~/.fenmenex/sheets), see SheetStore.cs, and a read hands back
// what was written. The initializer's credential is kept but not used.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;

namespace Google.Apis.Sheets.v4
{
	public class SheetsService : IDisposable
	{
		public static class Scope
		{
			public const string Spreadsheets = "https://www.googleapis.com/auth/spreadsheets";
			public const string SpreadsheetsReadonly = "https://www.googleapis.com/auth/spreadsheets.readonly";
		}

		public BaseClientService.Initializer Initializer { get; private set; }
		public string ApplicationName { get; private set; }
		public SpreadsheetsResource Spreadsheets { get; private set; }

		public SheetsService() : this(new BaseClientService.Initializer())
		{
		}

		public SheetsService(BaseClientService.Initializer initializer)
		{
			Initializer = initializer ?? new BaseClientService.Initializer();
			ApplicationName = Initializer.ApplicationName;
			Spreadsheets = new SpreadsheetsResource(new SheetStore());
		}

		/// <summary>
		/// Dispose does nothing in this stub, whereas the library's service releases its HTTP
		/// client when disposed.
		/// </summary>
		public void Dispose()
		{
		}
	}

	/// <summary>A request: set its options, then Execute() does the work.</summary>
	public abstract class SheetsBaseServiceRequest<TResponse>
	{
		internal readonly SheetStore Store;

		internal SheetsBaseServiceRequest(SheetStore store)
		{
			Store = store;
		}

		/// <summary>The response field mask; the stand-in always answers in full.</summary>
		public virtual string Fields { get; set; }

		public abstract TResponse Execute();

		public Task<TResponse> ExecuteAsync()
		{
			return ExecuteAsync(CancellationToken.None);
		}

		public Task<TResponse> ExecuteAsync(CancellationToken cancellationToken)
		{
			// The token only stops the task if it is cancelled before the task starts, because
			// Execute itself never checks it; the library passes the token on, so it can also
			// cancel a request already in progress.
			return Task.Run(() => Execute(), cancellationToken);
		}
	}

	public class SpreadsheetsResource
	{
		private readonly SheetStore Store;

		internal SpreadsheetsResource(SheetStore store)
		{
			Store = store;
			Values = new ValuesResource(store);
		}

		public virtual ValuesResource Values { get; private set; }

		public virtual CreateRequest Create(Spreadsheet body)
		{
			return new CreateRequest(Store, body);
		}

		public virtual GetRequest Get(string spreadsheetId)
		{
			return new GetRequest(Store, spreadsheetId);
		}

		public virtual BatchUpdateRequest BatchUpdate(BatchUpdateSpreadsheetRequest body, string spreadsheetId)
		{
			return new BatchUpdateRequest(Store, body, spreadsheetId);
		}

		public class CreateRequest : SheetsBaseServiceRequest<Spreadsheet>
		{
			private readonly Spreadsheet Body;

			internal CreateRequest(SheetStore store, Spreadsheet body) : base(store)
			{
				Body = body;
			}

			public override Spreadsheet Execute()
			{
				return Store.Create(Body);
			}
		}

		public class GetRequest : SheetsBaseServiceRequest<Spreadsheet>
		{
			private readonly string SpreadsheetId;

			internal GetRequest(SheetStore store, string spreadsheetId) : base(store)
			{
				SpreadsheetId = spreadsheetId;
			}

			public override Spreadsheet Execute()
			{
				return Store.Get(SpreadsheetId);
			}
		}

		public class BatchUpdateRequest : SheetsBaseServiceRequest<BatchUpdateSpreadsheetResponse>
		{
			private readonly BatchUpdateSpreadsheetRequest Body;
			private readonly string SpreadsheetId;

			internal BatchUpdateRequest(SheetStore store, BatchUpdateSpreadsheetRequest body, string spreadsheetId) : base(store)
			{
				Body = body;
				SpreadsheetId = spreadsheetId;
			}

			public override BatchUpdateSpreadsheetResponse Execute()
			{
				return Store.BatchUpdate(SpreadsheetId, Body);
			}
		}

		public class ValuesResource
		{
			private readonly SheetStore Store;

			internal ValuesResource(SheetStore store)
			{
				Store = store;
			}

			public virtual GetRequest Get(string spreadsheetId, string range)
			{
				return new GetRequest(Store, spreadsheetId, range);
			}

			public virtual UpdateRequest Update(ValueRange body, string spreadsheetId, string range)
			{
				return new UpdateRequest(Store, body, spreadsheetId, range);
			}

			/// <summary>
			/// The body argument is dropped and only the id and range reach the store, while the
			/// library sends the body with the request.
			/// </summary>
			public virtual ClearRequest Clear(ClearValuesRequest body, string spreadsheetId, string range)
			{
				return new ClearRequest(Store, spreadsheetId, range);
			}

			public class GetRequest : SheetsBaseServiceRequest<ValueRange>
			{
				private readonly string SpreadsheetId;
				private readonly string Range;

				internal GetRequest(SheetStore store, string spreadsheetId, string range) : base(store)
				{
					SpreadsheetId = spreadsheetId;
					Range = range;
				}

				public enum ValueRenderOptionEnum
				{
					FORMATTEDVALUE = 0,
					UNFORMATTEDVALUE = 1,
					FORMULA = 2,
				}

				public virtual ValueRenderOptionEnum? ValueRenderOption { get; set; }

				public override ValueRange Execute()
				{
					// UNFORMATTEDVALUE and FORMULA both set bFormatted to false, so this stub
					// cannot ask the store for a cell's formula, whereas the API returns formulas
					// for FORMULA.
					bool bFormatted = (ValueRenderOption ?? ValueRenderOptionEnum.FORMATTEDVALUE) == ValueRenderOptionEnum.FORMATTEDVALUE;
					return Store.GetValues(SpreadsheetId, Range, bFormatted);
				}
			}

			public class UpdateRequest : SheetsBaseServiceRequest<UpdateValuesResponse>
			{
				private readonly ValueRange Body;
				private readonly string SpreadsheetId;
				private readonly string Range;

				internal UpdateRequest(SheetStore store, ValueRange body, string spreadsheetId, string range) : base(store)
				{
					Body = body;
					SpreadsheetId = spreadsheetId;
					Range = range;
				}

				public enum ValueInputOptionEnum
				{
					INPUTVALUEOPTIONUNSPECIFIED = 0,
					RAW = 1,
					USERENTERED = 2,
				}

				public virtual ValueInputOptionEnum? ValueInputOption { get; set; }

				public override UpdateValuesResponse Execute()
				{
					if ((ValueInputOption ?? ValueInputOptionEnum.INPUTVALUEOPTIONUNSPECIFIED) == ValueInputOptionEnum.INPUTVALUEOPTIONUNSPECIFIED)
						throw new GoogleApiException("Sheets", "'valueInputOption' is required but not specified");
					return Store.UpdateValues(SpreadsheetId, Range, Body, ValueInputOption == ValueInputOptionEnum.USERENTERED);
				}
			}

			public class ClearRequest : SheetsBaseServiceRequest<ClearValuesResponse>
			{
				private readonly string SpreadsheetId;
				private readonly string Range;

				internal ClearRequest(SheetStore store, string spreadsheetId, string range) : base(store)
				{
					SpreadsheetId = spreadsheetId;
					Range = range;
				}

				public override ClearValuesResponse Execute()
				{
					return Store.ClearValues(SpreadsheetId, Range);
				}
			}

			/// <summary>Named by the web app's `using static`; it appends no rows (no caller does).</summary>
			public class AppendRequest
			{
			}
		}
	}
}
