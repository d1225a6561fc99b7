/*
 * Holds one job applicant record as a plain data object that the Grove ORM maps onto the
 * WEB_JobSeeker table, with each property bound to the column named in its attribute and ID as the
 * key. There is no logic or validation, and the empty constructor leaves every field at its type
 * default, so callers must set each value they need before saving.
 */
using System;

namespace BelleRia.Entities
{
	/// <summary>
	/// This attribute ties the class to the WEB_JobSeeker table. Changing the string points every
	/// load and save at a different table, while renaming the class does not.
	/// </summary>
	[Grove.ORM.DataTable("WEB_JobSeeker")]
	public class EWebJobSeeker
	{
		/// <summary>
		/// Unlike the other entity constructors here, this one sets nothing. Strings start null,
		/// numbers start at zero and Birthday starts at DateTime.MinValue, and any field left unset
		/// keeps those values.
		/// </summary>
		public EWebJobSeeker()
		{
		}
		private long _ID;
		/// <summary>
		/// KeyField rather than DataField marks ID as the row key. Because it is a long, it is 0 on
		/// a new instance.
		/// </summary>
		[Grove.ORM.KeyField("ID")] 
		public long ID
		{
			get{ return this._ID; }
			set{ this._ID = value; }
		}
		private string _Department;
		[Grove.ORM.DataField("Department")] 
		public string Department
		{
			get{ return this._Department; }
			set{ this._Department = value; }
		}
		private string _Station;
		[Grove.ORM.DataField("Station")] 
		public string Station
		{
			get{ return this._Station; }
			set{ this._Station = value; }
		}
		/// <summary>
		/// Current and expected earnings are both held as double values and are 0 when unset.
		/// </summary>
		private double _CurrEarning;
		[Grove.ORM.DataField("CurrEarning")] 
		public double CurrEarning
		{
			get{ return this._CurrEarning; }
			set{ this._CurrEarning = value; }
		}
		private double _ExpEarning;
		[Grove.ORM.DataField("ExpEarning")] 
		public double ExpEarning
		{
			get{ return this._ExpEarning; }
			set{ this._ExpEarning = value; }
		}
		private string _Name;
		[Grove.ORM.DataField("Name")] 
		public string Name
		{
			get{ return this._Name; }
			set{ this._Name = value; }
		}
		private string _Byname;
		[Grove.ORM.DataField("Byname")] 
		public string Byname
		{
			get{ return this._Byname; }
			set{ this._Byname = value; }
		}
		/// <summary>
		/// DateTime is a value type, so an unset Birthday is DateTime.MinValue rather than null.
		/// Code that reads it cannot test for null to detect a missing date.
		/// </summary>
		private DateTime _Birthday;
		[Grove.ORM.DataField("Birthday")] 
		public DateTime Birthday
		{
			get{ return this._Birthday; }
			set{ this._Birthday = value; }
		}
		/// <summary>
		/// Sex is held as a short code, not as text. This class does not define what each number
		/// means.
		/// </summary>
		private short _Sex;
		[Grove.ORM.DataField("Sex")] 
		public short Sex
		{
			get{ return this._Sex; }
			set{ this._Sex = value; }
		}
		private string _Visage;
		[Grove.ORM.DataField("Visage")] 
		public string Visage
		{
			get{ return this._Visage; }
			set{ this._Visage = value; }
		}
		private string _Nation;
		[Grove.ORM.DataField("Nation")] 
		public string Nation
		{
			get{ return this._Nation; }
			set{ this._Nation = value; }
		}
		private string _IdCard;
		[Grove.ORM.DataField("IdCard")] 
		public string IdCard
		{
			get{ return this._IdCard; }
			set{ this._IdCard = value; }
		}
		private string _NativePlace;
		[Grove.ORM.DataField("NativePlace")] 
		public string NativePlace
		{
			get{ return this._NativePlace; }
			set{ this._NativePlace = value; }
		}
		private string _Residence;
		[Grove.ORM.DataField("Residence")] 
		public string Residence
		{
			get{ return this._Residence; }
			set{ this._Residence = value; }
		}
		/// <summary>
		/// Stature is a float, the only single-precision field in the class.
		/// </summary>
		private float _Stature;
		[Grove.ORM.DataField("Stature")] 
		public float Stature
		{
			get{ return this._Stature; }
			set{ this._Stature = value; }
		}
		/// <summary>
		/// Marriage is a short code like Sex and also defaults to 0.
		/// </summary>
		private short _Marriage;
		[Grove.ORM.DataField("Marriage")] 
		public short Marriage
		{
			get{ return this._Marriage; }
			set{ this._Marriage = value; }
		}
		private string _Religion;
		[Grove.ORM.DataField("Religion")] 
		public string Religion
		{
			get{ return this._Religion; }
			set{ this._Religion = value; }
		}
		private string _Degree;
		[Grove.ORM.DataField("Degree")] 
		public string Degree
		{
			get{ return this._Degree; }
			set{ this._Degree = value; }
		}
		private string _School;
		[Grove.ORM.DataField("School")] 
		public string School
		{
			get{ return this._School; }
			set{ this._School = value; }
		}
		private string _Specialty;
		[Grove.ORM.DataField("Specialty")] 
		public string Specialty
		{
			get{ return this._Specialty; }
			set{ this._Specialty = value; }
		}
		private string _Post;
		[Grove.ORM.DataField("Post")] 
		public string Post
		{
			get{ return this._Post; }
			set{ this._Post = value; }
		}
		private string _Health;
		[Grove.ORM.DataField("Health")] 
		public string Health
		{
			get{ return this._Health; }
			set{ this._Health = value; }
		}
		private string _Address1;
		[Grove.ORM.DataField("Address1")] 
		public string Address1
		{
			get{ return this._Address1; }
			set{ this._Address1 = value; }
		}
		private string _Address2;
		[Grove.ORM.DataField("Address2")] 
		public string Address2
		{
			get{ return this._Address2; }
			set{ this._Address2 = value; }
		}
		private string _Telephone1;
		[Grove.ORM.DataField("Telephone1")] 
		public string Telephone1
		{
			get{ return this._Telephone1; }
			set{ this._Telephone1 = value; }
		}
		private string _Mobile;
		[Grove.ORM.DataField("Mobile")] 
		public string Mobile
		{
			get{ return this._Mobile; }
			set{ this._Mobile = value; }
		}
		private string _Linkman;
		[Grove.ORM.DataField("Linkman")] 
		public string Linkman
		{
			get{ return this._Linkman; }
			set{ this._Linkman = value; }
		}
		private string _Telephone2;
		[Grove.ORM.DataField("Telephone2")] 
		public string Telephone2
		{
			get{ return this._Telephone2; }
			set{ this._Telephone2 = value; }
		}
		private string _Email;
		[Grove.ORM.DataField("Email")] 
		public string Email
		{
			get{ return this._Email; }
			set{ this._Email = value; }
		}
		/// <summary>
		/// MSNQQ is a single string column, and the class does not split or check what is stored in
		/// it.
		/// </summary>
		private string _MSNQQ;
		[Grove.ORM.DataField("MSNQQ")] 
		public string MSNQQ
		{
			get{ return this._MSNQQ; }
			set{ this._MSNQQ = value; }
		}
		/// <summary>
		/// FamilyInfo, Craftsmanship, EducationInfo and WorkInfo are free-text strings with no
		/// length or format checks here.
		/// </summary>
		private string _FamilyInfo;
		[Grove.ORM.DataField("FamilyInfo")] 
		public string FamilyInfo
		{
			get{ return this._FamilyInfo; }
			set{ this._FamilyInfo = value; }
		}
		private string _Craftsmanship;
		[Grove.ORM.DataField("Craftsmanship")] 
		public string Craftsmanship
		{
			get{ return this._Craftsmanship; }
			set{ this._Craftsmanship = value; }
		}
		private string _EducationInfo;
		[Grove.ORM.DataField("EducationInfo")] 
		public string EducationInfo
		{
			get{ return this._EducationInfo; }
			set{ this._EducationInfo = value; }
		}
		private string _WorkInfo;
		[Grove.ORM.DataField("WorkInfo")] 
		public string WorkInfo
		{
			get{ return this._WorkInfo; }
			set{ this._WorkInfo = value; }
		}
		/// <summary>
		/// Flag1 to Flag4 are four separate string columns with identical plain accessors. Nothing
		/// in the class gives them a fixed meaning or a set of allowed values.
		/// </summary>
		private string _Flag1;
		[Grove.ORM.DataField("Flag1")] 
		public string Flag1
		{
			get{ return this._Flag1; }
			set{ this._Flag1 = value; }
		}
		private string _Flag2;
		[Grove.ORM.DataField("Flag2")] 
		public string Flag2
		{
			get{ return this._Flag2; }
			set{ this._Flag2 = value; }
		}
		private string _Flag3;
		[Grove.ORM.DataField("Flag3")] 
		public string Flag3
		{
			get{ return this._Flag3; }
			set{ this._Flag3 = value; }
		}
		private string _Flag4;
		[Grove.ORM.DataField("Flag4")] 
		public string Flag4
		{
			get{ return this._Flag4; }
			set{ this._Flag4 = value; }
		}
		/// <summary>
		/// Answer1 to Answer9 follow the same pattern: nine independent string columns, each null
		/// until set.
		/// </summary>
		private string _Answer1;
		[Grove.ORM.DataField("Answer1")] 
		public string Answer1
		{
			get{ return this._Answer1; }
			set{ this._Answer1 = value; }
		}
		private string _Answer2;
		[Grove.ORM.DataField("Answer2")] 
		public string Answer2
		{
			get{ return this._Answer2; }
			set{ this._Answer2 = value; }
		}
		private string _Answer3;
		[Grove.ORM.DataField("Answer3")] 
		public string Answer3
		{
			get{ return this._Answer3; }
			set{ this._Answer3 = value; }
		}
		private string _Answer4;
		[Grove.ORM.DataField("Answer4")] 
		public string Answer4
		{
			get{ return this._Answer4; }
			set{ this._Answer4 = value; }
		}
		private string _Answer5;
		[Grove.ORM.DataField("Answer5")] 
		public string Answer5
		{
			get{ return this._Answer5; }
			set{ this._Answer5 = value; }
		}
		private string _Answer6;
		[Grove.ORM.DataField("Answer6")] 
		public string Answer6
		{
			get{ return this._Answer6; }
			set{ this._Answer6 = value; }
		}
		private string _Answer7;
		[Grove.ORM.DataField("Answer7")] 
		public string Answer7
		{
			get{ return this._Answer7; }
			set{ this._Answer7 = value; }
		}
		private string _Answer8;
		[Grove.ORM.DataField("Answer8")] 
		public string Answer8
		{
			get{ return this._Answer8; }
			set{ this._Answer8 = value; }
		}
		private string _Answer9;
		[Grove.ORM.DataField("Answer9")] 
		public string Answer9
		{
			get{ return this._Answer9; }
			set{ this._Answer9 = value; }
		}
		/// <summary>
		/// Summary is the last mapped column. To add a column, add a private field and a property
		/// with a DataField attribute naming the column, as every property above does.
		/// </summary>
		private string _Summary;
		[Grove.ORM.DataField("Summary")] 
		public string Summary
		{
			get{ return this._Summary; }
			set{ this._Summary = value; }
		}
	}
}
