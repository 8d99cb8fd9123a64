/*
 * Holds one flag per user permission, such as seeing prices, changing users or settings, modifying
 * payments, returns and showing profit. Every flag starts false until set; Free, Free1 and Free2
 * are plain flags like the rest.
 */
namespace Almohaseb3Mobile.Models
{
    public class UserPermissions
    {
        public bool See_Price { get; set; }    
        public bool Change_Users { get; set; }
        public bool Change_Settings { get; set; }
        public bool Modify_Payment { get; set; }
        public bool Registration_Expenses { get; set; }
        public bool Showing_Income{ get; set; }
        public bool Returns { get; set; }
        public bool Show_Profit { get; set; }
        public bool Price_Adjustment { get; set; }
        public bool Storage_Display { get; set; }
        public bool Sales_List { get; set; }
        public bool Free { get; set; }
        public bool Free1 { get; set; }
        public bool Free2 { get; set; }
    }
}
