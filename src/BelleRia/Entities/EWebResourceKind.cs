/*
 * Represents one category row of WEB_ResourceKind, mapped by Grove ORM attributes. ResourceUtil
 * links categories into a tree by matching a row's Parent against another row's KindId.
 */
namespace BelleRia.Entities
{
	[Grove.ORM.DataTable("WEB_ResourceKind")]
	public class EWebResourceKind
	{
		/// <summary>
		/// Strings start empty and Layer and Flag start at 0. A new kind therefore has Parent ''
		/// and is returned by getChildKinds("") and by getMenu(null).
		/// </summary>
		public EWebResourceKind()
		{
			this._KindId = "";
			this._KindName = "";
			this._Parent = "";
			this._Layer = 0;
			this._Flag=0;
			this._PageUrl="";
		}

		private long _ID;
		[Grove.ORM.KeyField("ID")] 
		public long ID
		{
			get{ return this._ID; }
			set{ this._ID = value; }
		}
		private string _KindId;
		[Grove.ORM.DataField("KindId")] 
		public string KindId
		{
			get{ return this._KindId; }
			set{ this._KindId = value; }
		}
		private string _KindName;
		[Grove.ORM.DataField("KindName")] 
		public string KindName
		{
			get{ return this._KindName; }
			set{ this._KindName = value; }
		}
		private string _Parent;
		[Grove.ORM.DataField("Parent")] 
		public string Parent
		{
			get{ return this._Parent; }
			set{ this._Parent = value; }
		}
		private int _Layer;
		[Grove.ORM.DataField("Layer")] 
		public int Layer
		{
			get{ return this._Layer; }
			set{ this._Layer = value; }
		}

		private short _Flag;
		[Grove.ORM.DataField("Flag")] 
		public short Flag
		{
			get{ return this._Flag; }
			set{ this._Flag = value; }
		}

		private string _PageUrl;
		[Grove.ORM.DataField("PageUrl")] 
		public string PageUrl
		{
			get{ return this._PageUrl; }
			set{ this._PageUrl = value; }
		}
	}
}
