/*
 * User or customer record. Several pairs of differently named properties read and write the same
 * backing field, so the object serializes under either naming.
 */
using Almohaseb3Mobile.Models;
using Newtonsoft.Json;

namespace RemoteBusinessManager
{
    public class Person 
    {
		private string personName;
		private string userName;
		private string personNumber;
		private string personBalance;
		private string status;
		private string password;
		private string level;

		private string note;

		private string phone;
		/// <summary>
		/// Starts as an empty string, so Msg is not null unless it is set to null.
		/// </summary>
		private string msg = "";
		public Person(string msg)
		{
			this.Msg = msg;
		}
		public Person() { }
		
		/// <summary>
		/// name and Person_Name share personName, so setting one changes the other.
		/// </summary>
		public string name
		{
			get
			{
				return personName;
			}
			set
			{
				this.personName = value;
			}
		}
		/// <summary>
		/// Password and Person_Pass both use the password field.
		/// </summary>
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				this.password = value;
			}
		}
		/// <summary>
		/// personNo and Person_No both use the personNumber field.
		/// </summary>
		public string personNo
		{
			get
			{
				return personNumber;
			}
			set
			{
				this.personNumber = value;
			}
		}
		public string Msg { get {
                return msg;
            } set {
                msg = value;
            } }
		public string balance
		{
			get
			{
				return personBalance;
			}
			set
			{
				personBalance = value;
			}
		}

		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}
		public string Person_Name { get {
				return personName;
			} set {
				this.personName = value;
			} }

		public string Person_Pass { get {
				return password;
			} set {
				this.password = value;
			} }

		public string Person_No { get {
				return personNumber;
			} set {
				this.personNumber = value;
			} }

		public string Level { get {
				return level;
			} set {
				this.level = value;
			} }

		public UserPermissions Permissions { get; set; }

		/// <summary>
		/// Name is held in userName and is separate from lowercase name, which uses personName, so
		/// the two can differ.
		/// </summary>
		public string Name { get {
				return userName;
			} set {
				this.userName = value;
			} }

		public string Note { get {
				return note;
			} set {
				note = value;
			} }

		public string Phone { get {
				return phone;
			} set {
				this.phone = value;
			} }
	}
}
