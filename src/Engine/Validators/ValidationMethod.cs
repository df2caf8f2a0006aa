using System;
using System.Xml.Serialization;
using Zeta.EnterpriseLibrary.Common;

namespace WeldaZo.Engine.Validators
{
    /// <summary>
    /// Validation methods
    /// </summary>
    [Serializable]
    public class ValidationMethod : IDumpable
    {
        #region Public Enums

        /// <summary>
        /// What a rule measures. SingleFile and FileGroup also read DomainName, as a file name and
        /// a search pattern.
        /// </summary>
        public enum ValidationDomainType
        {
            Directory,
            NewestFile,
            OldestFile,
            SingleFile,
            FileGroup
        }

        /// <summary>
        /// MinSize checks a size and MaxAge an age; the limit itself is held as text in Value.
        /// </summary>
        public enum ValidationMethodType
        {
            MinSize,
            MaxAge
        }

        /// <summary>
        /// How serious a failed check is; None is the default for a new instance.
        /// </summary>
        public enum ValidationSignificanceLevelType
        {
            None,
            WarningLevel,
            ErrorLevel
        }

        #endregion

        #region Private Members

        private ValidationDomainType _domain;
        /// <summary>
        /// Starts as an empty string so Dump and serialization get a string when the parameterless
        /// constructor is used.
        /// </summary>
        private string _domainName = String.Empty;
        private ValidationMethodType _type;
        private string _value = String.Empty;
        private ValidationSignificanceLevelType _significanceLevel;

        #endregion

        #region Constructor

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to read rules back from XML.
        /// </summary>
        public ValidationMethod() { }

        /// <summary>
        /// Stores the arguments as given, with no checks on domainName or value.
        /// </summary>
        public ValidationMethod(ValidationDomainType domain, string domainName, ValidationMethodType type, string value, ValidationSignificanceLevelType significanceLevel)
        {
            _domain = domain;
            _domainName = domainName;
            _type = type;
            _value = value;
            _significanceLevel = significanceLevel;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Validation method type
        /// </summary>
        [XmlAttribute()]
        public ValidationMethodType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Domain
        /// </summary>
        [XmlAttribute()]
        public ValidationDomainType Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        /// <summary>
        /// Domain name
        /// </summary>
        [XmlAttribute()]
        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        /// <summary>
        /// Value
        /// </summary>
        [XmlAttribute()]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Significance level of a partical validation method
        /// </summary>
        [XmlAttribute()]
        public ValidationSignificanceLevelType SignificanceLevel
        {
            get { return _significanceLevel; }
            set { _significanceLevel = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// يکسري اطلاعات بدرد کاربر و ديباگ را به صورت رشته باز مي گرداند
        /// </summary>
        public string Dump()
        {
            return Dump(0, true);
        }

        /// <summary>
        /// يکسري اطلاعات بدرد کاربر و ديباگ را به صورت رشته باز مي گرداند
        /// </summary>
        /// <param name="indentLevel">سطح تورفتگي اين بخش از مشخصات کلي</param>
        /// <param name="deep">آيا همراه با مشخصات تودرتو، اين قسمت بايد چاپ شود؟</param>
        public string Dump(int indentLevel, bool deep)
        {
            // Lines appear in this order: type, domain, domain name, value, significance level.
            DumpBuilder db = new DumpBuilder(indentLevel, deep, this.GetType());

            db.AddLine("Type", this._type);
            db.AddLine("Domain", this._domain);
            db.AddLine("Domain name", this._domainName);
            db.AddLine("Value", this._value);
            db.AddLine("Significance level", this._significanceLevel);

            return db.ToString();
        }

        #endregion
    }
}
