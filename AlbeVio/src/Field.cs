/*
 * Holds one named, typed value with lazily created nested lines. Setting Value raises OnChanged
 * with the name and new value, and the As accessors read the value with DBNull treated as empty or
 * zero.
 */
namespace AlbeVio
{
	using System;
	using System.Runtime.InteropServices;
	
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Field : IField
	{
		public IDataFields Lines
		{
			get
			{ 
				if ( this.DataFields == null ) 
				{
						// Created on first access and named after this field.
						this.DataFields = new DataFields(this.Name);
				};			
				return this.DataFields;
			}
		}
		
		public System.Collections.Generic.IEnumerable<IFields> FirstLines
		{
			get
			{
				return this.Lines.GetFields();
			}
		}
		
		private object Value_ = null;
		
		private IDataFields DataFields = null;
		
		public string Name {get; set;}
		
		public System.Type Type {get; set;}
		
		public object Value
		{ 
			get
			{ 
				return this.Value_;
			}
			set
			{ 
            	this.Value_ = value;
				// Raised on every set, even when the value is unchanged.
				if ( OnChanged != null ) 
					OnChanged(this, new BusinessObjectEventArgs(this.Name, value));
			} 
		} 
		public string AsString
		{
    		get
    		{
    			// A null Value makes this throw, while AsInteger and AsFloat return 0 through
    			// Convert.
    			return (System.DBNull.Value == this.Value) ? (string.Empty) : (this.Value.ToString());
    		}
		}
		
		public int AsInteger
		{
    		get
    		{
    			return (System.DBNull.Value == this.Value) ? (0) : (System.Convert.ToInt32(this.Value));
    		}
		}
		
		public double AsFloat
		{
    		get
    		{
    			return (System.DBNull.Value == this.Value) ? (0) : (System.Convert.ToDouble(this.Value));
    		}
			set
			{
    				// Goes through Value, so OnChanged fires here too.
    				this.Value = value;
    		}
		}
		
		public event BusinessObjectEventHandler OnChanged;
    }
}
