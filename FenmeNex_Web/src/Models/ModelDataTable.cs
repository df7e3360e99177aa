/*
 * Builds fixed sample tables with two string columns, First and Last, and binds each one to a new
 * grid model. Each method replaces both the table and the grid model, so whichever method ran last
 * decides what a view bound to them shows.
 */
using System.Web;
using FenmeNex_Web.Models;
using cysafen;
using Infragistics.Web.Mvc;
using System.Data;

namespace FenmeNex_Web.Models
{
    public class ModelDataTable
    {
        public DataTable dt;
        public GridModel GridModel;

        public void GetTestResults1()
        {
            // The table is rebuilt on every call, so calling this twice still leaves two rows, not
            // four.
            dt = new DataTable();
            dt.Columns.Add("First");
            dt.Columns.Add("Last");

            DataRow dr = dt.NewRow();
            dr["First"] = "Buzz";
            dr["Last"] = "Aldrin";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["First"] = "John";
            dr["Last"] = "Glenn";
            dt.Rows.Add(dr);

            GridModel = new GridModel();
            GridModel.DataSource = dt;
            GridModel.DataBind();
        }

        public void GetTestResults2()
        {
            dt = new DataTable();
            dt.Columns.Add("First");
            dt.Columns.Add("Last");

            // i runs from 1 to 10000 inclusive, giving 10000 rows from "First 1"/"Last 1" to
            // "First 10000"/"Last 10000".
            for (int i = 1; i <= 10000; i++)
            {
                DataRow dr = dt.NewRow();

                dr["First"] = "First " + i.ToString();
                dr["Last"] = "Last " + i.ToString();

                dt.Rows.Add(dr);
            }

            GridModel = new GridModel();
            GridModel.DataSource = dt;
            GridModel.DataBind();
        }
    }
}
