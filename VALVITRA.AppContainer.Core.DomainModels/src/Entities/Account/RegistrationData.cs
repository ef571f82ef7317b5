/*
 * RegistrationInfo is what RegisterOrLogIn receives and RegistrationData is what it returns, and
 * both carry the same person and company fields.
 */
using System;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Account
{
    public class RegistrationData: EntityBase<Guid>
    {
        public string FirstName { get; set; }
        public string Email { get; set; }
        public string CompanyName { get; set; }
        public string CompanySize { get; set; }
        public string Role { get; set; }
        public string Country { get; set; }
        public string CompanyPostalCode { get; set; }
    }

    /// <summary>
    /// Id is declared here directly rather than inherited from EntityBase, so this request type is
    /// not an entity.
    /// </summary>
    public class RegistrationInfo
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string CompanyName { get; set; }
        public string CompanySize { get; set; }
        public string Role { get; set; }
        public string Country { get; set; }
        public string CompanyPostalCode { get; set; }
    }
}
