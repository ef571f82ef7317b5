/*
 * User profile entity built on EntityBase<Guid>, so its key is a Guid and it also carries the
 * inherited Enabled flag. Each property declared here is backed by a private field: its getter
 * returns that field, and its setter passes the field by ref together with the new value to the
 * inherited ChangeAndNotify, which lets that helper overwrite it. Id and Enabled are
 * auto-properties and do not go through that helper.
 */
using System;
using System.Collections.Generic;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public class User : EntityBase<Guid>
    {
        /// <summary>
        /// Backing fields: each one is read only by its own property and written only through
        /// ChangeAndNotify in that property's setter.
        /// </summary>
        private string _firstName;

        private string _email;

        private string _companyName;

        private string _companySize;

        private string _companyPostalCode;

        private string _country;

        private string _role;

        private SalesRep _salesRep;

        private string _engaged;

        /// <summary>
        /// Has no initializer, so SkippedVersions stays null until a list is assigned.
        /// </summary>
        private List<string> _skippedVersions;

        /// <summary>
        /// Nullable, so it starts as null, and assigning null later also goes through the setter.
        /// </summary>
        private DateTime? _snoozeUpdatesEndTime;

        private bool _isInternalUser;

        public string FirstName
        {
            get
            {
                return _firstName;
            }

            set
            {
                ChangeAndNotify(ref _firstName, value);
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                ChangeAndNotify(ref _email, value);
            }
        }

        public string CompanyName
        {
            get
            {
                return _companyName;
            }

            set
            {
                ChangeAndNotify(ref _companyName, value);
            }
        }

        public string CompanySize
        {
            get
            {
                return _companySize;
            }

            set
            {
                ChangeAndNotify(ref _companySize, value);
            }
        }

        public string CompanyPostalCode
        {
            get
            {
                return _companyPostalCode;
            }

            set
            {
                ChangeAndNotify(ref _companyPostalCode, value);
            }
        }

        public string Country
        {
            get
            {
                return _country;
            }

            set
            {
                ChangeAndNotify(ref _country, value);
            }
        }

        public string Role
        {
            get
            {
                return _role;
            }

            set
            {
                ChangeAndNotify(ref _role, value);
            }
        }

        public SalesRep SalesRep
        {
            get
            {
                return _salesRep;
            }

            set
            {
                // Only assigning a different SalesRep reaches ChangeAndNotify; editing fields on
                // the SalesRep already held bypasses this setter.
                ChangeAndNotify(ref _salesRep, value);
            }
        }

        public string Engaged
        {
            get
            {
                return _engaged;
            }

            set
            {
                ChangeAndNotify(ref _engaged, value);
            }
        }

        public List<string> SkippedVersions
        {
            get
            {
                return _skippedVersions;
            }

            set
            {
                // Only replacing the whole list reaches ChangeAndNotify; calling Add or Remove on
                // the returned list bypasses it.
                ChangeAndNotify(ref _skippedVersions, value);
            }
        }

        public DateTime? SnoozeUpdatesEndTime
        {
            get
            {
                return _snoozeUpdatesEndTime;
            }

            set
            {
                ChangeAndNotify(ref _snoozeUpdatesEndTime, value);
            }
        }

        public bool IsInternalUser
        {
            get
            {
                return _isInternalUser;
            }

            set
            {
                // The backing field defaults to false until a value is set.
                ChangeAndNotify(ref _isInternalUser, value);
            }
        }
    }
}
