/*
 * Represents one published item in the WEB_Resource table, mapped field by field through Grove ORM
 * attributes with ID as the key. The constructor seeds every field except ID and ViewState, so a
 * fresh object has no null strings and carries current dates. ResourceUtil filters these rows on
 * State, StartDate and LimitDay and sorts them on CreateDate and ResourceId, so those fields
 * decide what the listings show.
 */
using System;

namespace BelleRia.Entities
{
	[Grove.ORM.DataTable("WEB_Resource")]
	public class EWebResource
	{
		/// <summary>
		/// Strings start empty rather than null. CreateDate, PublicDate, StartDate and
		/// CourseStartDate all start at the moment of construction.
		/// </summary>
		public EWebResource()
		{
			this._ResourceId = 0;
			this._KindId = "";
			this._Keywords = "";
			this._Title = "";
			this._LinkURL = "";
			this._Summary = "";
			this._Content = "";
			this._CreateBy = "";
			this._TasterBy = "";
			this._CreateDate = DateTime.Now;
			this._PublicDate = DateTime.Now;
			// TasterDate instead starts at a fixed early date parsed from a string, so an unset
			// value is distinct from the creation time. DateTime.Parse reads that string using the
			// current culture.
			this._TasterDate = DateTime.Parse("1900-1-1");
			this._StartDate = DateTime.Now;
			// LimitDay is added to StartDate in the getNews query to form the end of the display
			// window. For example, a LimitDay of 7 ends the window seven days after StartDate.
			this._LimitDay = 0;
			// State starts at 0. ResourceUtil.getResources returns only rows whose State is '2' or
			// '3', so a new resource stays out of those lists until its State is changed.
			this._State = 0;
			this._FromBy = "";
			this._Hits = 0;
			this._TypeId = 0;
			this._FileId = 0;
			this._CourseStartDate = DateTime.Now;
            // DepartmentID is set through its property rather than its backing field, and it
            // defaults to 1, not 0.
            this.DepartmentID = 1;
		}

		private long _ID;
		[Grove.ORM.KeyField("ID")] 
		public long ID
		{
			get{ return this._ID; }
			set{ this._ID = value; }
		}
		/// <summary>
		/// ResourceId is a long that is separate from the key ID. getResource compares it against a
		/// quoted string, and getMaxResourceId returns it as text.
		/// </summary>
		private long _ResourceId;
		[Grove.ORM.DataField("ResourceId")] 
		public long ResourceId
		{
			get{ return this._ResourceId; }
			set{ this._ResourceId = value; }
		}
		private short _TypeId;
		[Grove.ORM.DataField("TypeId")] 
		public short TypeId
		{
			get{ return this._TypeId; }
			set{ this._TypeId = value; }
		}
		private long _FileId;
		[Grove.ORM.DataField("FileId")] 
		public long FileId
		{
			get{ return this._FileId; }
			set{ this._FileId = value; }
		}
		private string _KindId;
		[Grove.ORM.DataField("KindId")] 
		public string KindId
		{
			get{ return this._KindId; }
			set{ this._KindId = value; }
		}
		private string _Keywords;
		[Grove.ORM.DataField("Keywords")] 
		public string Keywords
		{
			get{ return this._Keywords; }
			set{ this._Keywords = value; }
		}
		private string _Title;
		[Grove.ORM.DataField("Title")] 
		public string Title
		{
			get{ return this._Title; }
			set{ this._Title = value; }
		}
		private string _LinkURL;
		[Grove.ORM.DataField("LinkURL")] 
		public string LinkURL
		{
			get{ return this._LinkURL; }
			set{ this._LinkURL = value; }
		}
		private string _Summary;
		[Grove.ORM.DataField("Summary")] 
		public string Summary
		{
			get{ return this._Summary; }
			set{ this._Summary = value; }
		}
		private string _Content;
		[Grove.ORM.DataField("Content")] 
		public string Content
		{
			get{ return this._Content; }
			set{ this._Content = value; }
		}
		private string _CreateBy;
		[Grove.ORM.DataField("CreateBy")] 
		public string CreateBy
		{
			get{ return this._CreateBy; }
			set{ this._CreateBy = value; }
		}
		private string _TasterBy;
		[Grove.ORM.DataField("TasterBy")] 
		public string TasterBy
		{
			get{ return this._TasterBy; }
			set{ this._TasterBy = value; }
		}
		private DateTime _CreateDate;
		[Grove.ORM.DataField("CreateDate")] 
		public DateTime CreateDate
		{
			get{ return this._CreateDate; }
			set{ 
				try
				{
					this._CreateDate = value;
				}
				catch
				{
					this._CreateDate = System.DateTime.MinValue;
				}
			}
		}
		private DateTime _PublicDate;
		[Grove.ORM.DataField("PublicDate")] 
		public DateTime PublicDate
		{
			get{ return this._PublicDate; }
			set{ 
				try
				{
					this._PublicDate = value;
				}
				catch
				{
					this._PublicDate = System.DateTime.MinValue;
				}
			}
		}
		private DateTime _TasterDate;
		[Grove.ORM.DataField("TasterDate")] 
		public DateTime TasterDate
		{
			get{ return this._TasterDate; }
			set{ 
				try
				{
					this._TasterDate = value;
				}
				catch
				{
					this._TasterDate = System.DateTime.MinValue;
				}
			}
		}
		private DateTime _StartDate;
		[Grove.ORM.DataField("StartDate")] 
		public DateTime StartDate
		{
			get{ return this._StartDate; }
			set{ 
				try
				{
					this._StartDate = value;
				}
				catch
				{
					this._StartDate = System.DateTime.MinValue;
				}
			}
		}
		private int _LimitDay;
		[Grove.ORM.DataField("LimitDay")] 
		public int LimitDay
		{
			get{ return this._LimitDay; }
			set{ this._LimitDay = value; }
		}
		private short _State;
		[Grove.ORM.DataField("State")] 
		public short State
		{
			get{ return this._State; }
			set{ this._State = value; }
		}
		private string _FromBy;
		[Grove.ORM.DataField("FromBy")] 
		public string FromBy
		{
			get{ return this._FromBy; }
			set{ this._FromBy = value; }
		}
		private int _DepartmentID;
		[Grove.ORM.DataField("DepartmentID")] 
		public int DepartmentID
		{
			get{ return this._DepartmentID; }
			set{ this._DepartmentID = value; }
		}
		/// <summary>
		/// Hits starts at 0, and nothing in this class increments it.
		/// </summary>
		private int _Hits;
		[Grove.ORM.DataField("Hits")] 
		public int Hits
		{
			get{ return this._Hits; }
			set{ this._Hits = value; }
		}
		/// <summary>
		/// The constructor does not touch ViewState, so it keeps the int default of 0.
		/// </summary>
		private int _ViewState;
		[Grove.ORM.DataField("ViewState")] 
		public int ViewState
		{
			get{ return this._ViewState; }
			set{ this._ViewState = value; }
		}
		private DateTime _CourseStartDate;
		[Grove.ORM.DataField("CourseStartDate")] 
		public DateTime CourseStartDate
		{
			get{ return this._CourseStartDate; }
			set{ 
				try
				{
					this._CourseStartDate = value;
				}
				catch
				{
					this._CourseStartDate = System.DateTime.MinValue;
				}
			}
		}
	}
}
