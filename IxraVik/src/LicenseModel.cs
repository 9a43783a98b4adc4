/*
 * Holds one license record as plain read/write properties, with no checks on any value. The public
 * parameterless constructor and public properties let toolsUtil's XmlSerializer build
 * List<LicenseModel> from XML, one property per element.
 */
using System;


namespace IxraVik
{
    public class LicenseModel
    {

       
        private string _GUID_;
        private string _DEALERS;
        private Int16 _RECORD;
        private DateTime? _DATE_;
        private string _CONTENT;
        private string _PRODUCT;
        private Int16 _LICENSECOUNT;
        private string _MACADD;

        /// <summary>
        /// Strings start as empty text rather than null, the counts at 0 and DATE_ unset, so
        /// elements missing from deserialized XML leave these defaults in place.
        /// </summary>
        public LicenseModel()
        {
            _MACADD = "";
            _GUID_ = "";
            _DEALERS = "";
            _RECORD = 0;
            _DATE_ = null;
            _CONTENT = "";
            _PRODUCT = "";
            _LICENSECOUNT = 0;
        }
        public string GUID_
        {
            get { return _GUID_; }
            set { _GUID_ = value; }
        }
        public string DEALERS
        {
            get { return _DEALERS; }
            set { _DEALERS = value; }
        }
        /// <summary>
        /// Int16 limits RECORD and LICENSECOUNT to -32768..32767, so a larger number in the XML
        /// makes deserialization throw.
        /// </summary>
        public Int16 RECORD
        {
            get { return _RECORD; }
            set { _RECORD = value; }
        }
        public DateTime? DATE_
        {
            get { return _DATE_; }
            set { _DATE_ = value; }
        }
        public string CONTENT
        {
            get { return _CONTENT; }
            set { _CONTENT = value; }
        }
        public string PRODUCT
        {
            get { return _PRODUCT; }
            set { _PRODUCT = value; }
        }
        public Int16 LICENSECOUNT
        {
            get { return _LICENSECOUNT; }
            set { _LICENSECOUNT = value; }
        }
        
        public string MACADD { get => _MACADD; set => _MACADD = value; }
    }

}
