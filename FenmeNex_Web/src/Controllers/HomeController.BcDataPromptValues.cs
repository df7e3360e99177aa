/*
 * Parses a JSON string into the caller's BcData, copying its process text and each prompt value by
 * list position. Returns false when the JSON, its BcData object or its prompt list is missing or
 * empty.
 */
using bcdata;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Microsoft.Owin.Security;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using Intuit.Ipp.DataService;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.Security;
using static Google.Apis.Sheets.v4.SpreadsheetsResource.ValuesResource.AppendRequest;
using static Google.Apis.Sheets.v4.SpreadsheetsResource.ValuesResource;
using cysafen;
using static System.Net.WebRequestMethods;
using System.Linq;
using Intuit.Ipp.LinqExtender;
using Google.Apis.Drive.v3;
using System.Web.UI.WebControls;
using Intuit.Ipp.OAuth2PlatformClient;


namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        protected Boolean CopyPromptValuesToBcData(string BcDataJsonString, ref BcData BcData)
        {
            dynamic bcData0 = JsonConvert.DeserializeObject<dynamic>(BcDataJsonString);
            if (bcData0 == null) return false;
            if (bcData0.BcData == null) return false;
            // This is copied before the prompt checks, so the process text is updated even when
            // the method then returns false.
            if (bcData0.BcData.sProcessText != null) BcData.sProcessText = bcData0.BcData.sProcessText;
            if (bcData0.BcData.Prompts == null) return false;
            if ((bcData0.BcData.Prompts.Count == null) || (bcData0.BcData.Prompts.Count == 0)) return false;
            // Copy JSON data to BcData; not ALL of BcData is transmitted to Javascript!!!
            int n = 0;
            while (n < bcData0.BcData.Prompts.Count)
            {
                if (bcData0.BcData.Prompts[n] != null)
                {
                    var s = bcData0.BcData.Prompts[n].sValue;
                    // Only positions present in both lists are written, so with 3 incoming prompts
                    // and 2 in BcData the third is ignored. A null value leaves the target prompt
                    // and its entered flag unchanged.
                    if ((s != null) && (n < BcData.Prompts.Count))
                    {
                        ((cysafen.Prompt)BcData.Prompts[n]).sValue = s;
                        ((cysafen.Prompt)BcData.Prompts[n]).bValueEntered = true;
                    }
                }
                n = n + 1;
            }

            // True does not mean any value was copied, since every entry may have been skipped.
            return true;
        }

    }
}
