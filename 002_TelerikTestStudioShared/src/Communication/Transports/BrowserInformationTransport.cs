/*
 * A plain data holder pairing a browser type with a version string. Both can be set freely with no
 * validation.
 */
using System;
using Telerik.TestStudio.Shared.Communication.Enums;

namespace Telerik.TestStudio.Shared.Communication.Transports
{
    public class BrowserInformationTransport
    {
        private BrowserType _type;
        /// <summary>
        /// Stays null until set.
        /// </summary>
        private string _version;

        public BrowserType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

    }
}
