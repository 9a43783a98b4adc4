/*
 * Carries the name of a changed property and its new value to change handlers; both are set once
 * in the constructor and are read-only afterwards.
 */
namespace AlbeVio
{
	using System;
	using System.Management;
	using System.Runtime.InteropServices;
	
	[ClassInterface(ClassInterfaceType.None)]
	public class BusinessObjectEventArgs : EventArgs
	{ 
		string strPropertyName = null;
		object objValue_ = null;
		
		public BusinessObjectEventArgs(string PropertyName, object Value)
		{ 
			strPropertyName = PropertyName;
			objValue_ = Value;
		} 
		public string PropertyName
		{ 
			get
			{ 
           		return strPropertyName;
			} 
		} 
		public object objValue
		{ 
			get
			{ 
           		return objValue_;
			} 
		} 
    }
}
