/*
 * Name and modification date of a project; the private setters fix both values at construction.
 */
using System;
using AnimateItMobile.Core.Util;

namespace AnimateItMobile.Core.DataLayer
{
    public class ProjectDetails
    {
        public string Name { get; private set; }

        public DateTime ModificationDate { get; private set; }

        public ProjectDetails(string name, DateTime modificationDate)
        {
            Name = name;
            ModificationDate = modificationDate;
        }
    }
}
