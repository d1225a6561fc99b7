/*
 * Attribute carrying one settable string, UseReadDb, for code that reads attributes to fetch.
 */
using System;

namespace BelleRia.Base
{
    public class ReadAttribute : Attribute
    {
        private string _useReadDb;

        public string UseReadDb
        {
            get { return _useReadDb; }
            set { _useReadDb = value; }
        }
    }
}
