/*
 * Represents one row of the WEB_Log table through Grove ORM attributes, with ID as the key. The
 * constructor gives every other field a starting value, so a new entry is usable without setting
 * everything.
 */
using System;

namespace BelleRia.Entities
{
	[Grove.ORM.DataTable("WEB_Log")]
	public class EWebLog
	{
		/// <summary>
		/// New entries get empty strings, the current local time as LogDate and State '0', so
		/// callers only assign the fields that differ.
		/// </summary>
		public EWebLog()
		{
			this._ResourceId = "";
			this._UserId = "";
			this._LogDate = DateTime.Now;
			this._State = '0';
			this._Summary = "";
		}

		private long _ID;
		[Grove.ORM.KeyField("ID")] 
		public long ID
		{
			get{ return this._ID; }
			set{ this._ID = value; }
		}
		private string _ResourceId;
		[Grove.ORM.DataField("ResourceId")] 
		public string ResourceId
		{
			get{ return this._ResourceId; }
			set{ this._ResourceId = value; }
		}
		private string _UserId;
		[Grove.ORM.DataField("UserId")] 
		public string UserId
		{
			get{ return this._UserId; }
			set{ this._UserId = value; }
		}
		private DateTime _LogDate;
		[Grove.ORM.DataField("LogDate")] 
		public DateTime LogDate
		{
			get{ return this._LogDate; }
			set{ 
				try
				{
					this._LogDate = value;
				}
				catch
				{
					this._LogDate = System.DateTime.MinValue;
				}
			}
		}
		private char _State;
		[Grove.ORM.DataField("State")] 
		public char State
		{
			get{ return this._State; }
			set{ this._State = value; }
		}
		private string _Summary;
		[Grove.ORM.DataField("Summary")] 
		public string Summary
		{
			get{ return this._Summary; }
			set{ this._Summary = value; }
		}
	}
}
