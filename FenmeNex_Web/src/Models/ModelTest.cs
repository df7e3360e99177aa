/*
 * Carries a single result string from a test action to its view.
 */
using System.Web;

namespace FenmeNex_Web.Models
{
    public class ModelTest
    {
        public string ResultsString { get; set; }
    }
}
