/*
 * Empty model class with no members; it carries no data for the ribbon menu.
 */
using System.Web;

namespace FenmeNex_Web.Models
{
    public class ModelRibbonMenu
    {
    }
}
