/*
 * Plain data holders with no methods: a meeting between two dates and a single-date holiday, each
 * with a name, guid text, background colour and image.
 */
using System;
using System.Drawing;

namespace cysafen
{

    public  class Meeting
    {
        public string sName = "";
        public string sGuid = "";

        /// <summary>
        /// Both dates start at midnight of the day the object is created, so start and end are
        /// equal until set.
        /// </summary>
        public DateTime StartDate = DateTime.Now.Date;
        public DateTime EndDate = DateTime.Now.Date;
       
        public Color BkColor = Color.LightYellow;
        public System.Drawing.Image Image;

    }





    public class Holiday
    {
        
        public string sName = "";
        public string sGuid = "";
        public DateTime Date = DateTime.Now.Date;
        public Color BkColor = Color.LightYellow;                
        public System.Drawing.Image Image;
       
        public string sImage="";
        public bool bEveryYear = true;
        public bool bNoTimeOff = false;
    }

    
}
