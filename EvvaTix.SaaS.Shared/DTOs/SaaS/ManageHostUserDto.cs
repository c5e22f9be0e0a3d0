/*
 * Carries a host user's name, email, role, admin flag and status. Every field except Id and
 * Password carries a ViewInReport attribute.
 */
using System;
using EvvaTix.SaaS.Shared.Attributes;

namespace EvvaTix.SaaS.Shared.DTOs.SaaS
{
    public class ManageHostUserDto
    {
        public Guid? Id { get; set; }
        
        /// <summary>
        /// The null! initializers only silence nullable warnings, so these strings stay null until
        /// they are set.
        /// </summary>
        [ViewInReport("Kullanıcı Adı", 999, true)]
        public string UserName { get; set; } = null!;
        
        [ViewInReport("E-Posta", 999, true)]
        public string Email { get; set; } = null!;
        
        [ViewInReport("Ad Soyad", 999, true)]
        public string FullName { get; set; } = null!;
        
        public string? Password { get; set; }
        
        [ViewInReport("Yetki Rolü", 999, true)]
        public string RoleName { get; set; } = null!;
        
        [ViewInReport("Admin mi?", 999, true)]
        public bool IsAdmin { get; set; } = false; // Sistem admini mi?
        
        [ViewInReport("Durum", 999, true)]
        public bool IsActive { get; set; } = true;
    }
}
