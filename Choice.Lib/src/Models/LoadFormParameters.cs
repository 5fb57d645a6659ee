/*
 * Holds the settings for loading a form, such as its object, form, title, data, tooltips,
 * commands, defaults and procedure; every string defaults to empty.
 */
using System;

using pelviTor.Base;


namespace Choice.Lib.Models {
    public class LoadFormParameters {
        public string Object { get; set; } = string.Empty;
        public string Form { get; set; } = string.Empty;
        /// <summary>
        /// Height and width start at -1 rather than 0, while the integer Resize has no initializer
        /// and starts at 0; PopupResize is a separate string.
        /// </summary>
        public int FormHeight { get; set; } = -1;
        public int FormWidth { get; set; } = -1;
        public string Title { get; set; } = string.Empty;
        public string FormData { get; set; } = string.Empty;
        public string PopupResize { get; set; } = string.Empty;
        public int Resize { get; set; }
        public string ToolTips { get; set; } = string.Empty;
        public string Commands { get; set; } = string.Empty;
        public string Defaults { get; set; } = string.Empty;
        public string ASP { get; set; } = string.Empty;
        public string Procedure { get; set; } = string.Empty;
    }
}
