/*
 * Returns the registered tenant's id, API key, company name and admin email, with a default
 * success message telling the caller to keep the API key.
 */
using System;

namespace EvvaTix.SaaS.Shared.DTOs.Tenancy
{
    public class RegisterTenantResponseDto
    {
        public Guid TenantId { get; set; }
        public Guid ApiKey { get; set; }
        public string CompanyName { get; set; }
        public string AdminEmail { get; set; }
        public string Message { get; set; } = "Kayıt başarıyla tamamlandı. ApiKey'inizi not almayı unutmayın.";
    }
}
