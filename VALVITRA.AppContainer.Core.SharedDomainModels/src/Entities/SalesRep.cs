/*
 * Sales representative entity whose contact fields feed three computed properties that build a
 * mail link, a phone link and a formatted phone string.
 */
using System;
using System.Text.RegularExpressions;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public class SalesRep : EntityBase<Guid>
    {
        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        public string Email { get; set; }

        public string SalesTerritory { get; set; }

        public string SalesRegion { get; set; }

        public string PhotoUrl { get; set; }

        public string EngagedUser { get; set; }

        public string EmailUri => "mailto:" + this.Email + "?body=%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0ASent via VALVITRA Ceiling Technix™ Revit add-in";
        
        public string PhoneNumberUri => $"tel:{this.PhoneNumber}";
        
        /// <summary>
        /// Rewrites the first run of ten word characters as three groups, so 5551234567 becomes
        /// (555) 123-4567; text with no such run comes back unchanged.
        /// </summary>
        public string PhoneNumberDisplayText => Regex.Replace(this.PhoneNumber, @"(\w{3})(\w{3})(\w{4})", "($1) $2-$3");
    }
}
