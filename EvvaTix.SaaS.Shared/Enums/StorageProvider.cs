using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

/// <summary>
/// Backed by a byte, so every member must stay within 0–255. Numbering starts at 1, leaving the
/// default 0 unnamed, so an unset provider can be told apart from a chosen one. Each value is set
/// explicitly: new members can be appended without shifting the others, and existing numbers should
/// keep their values. The Display name and Turkish description of each member are the text shown on
/// user-facing screens.
/// </summary>
public enum StorageProvider : byte
{
    /// <summary>
    /// S3 Compatible internal storage (Tenant Deployment)
    /// </summary>
    [Display(Name = "MinIO Storage", Description = "Şirket içi Ubuntu sunucusu üzerinde koşan yüksek performanslı S3 uyumlu nesne depolama.")]
    Minio = 1,

    /// <summary>
    /// Amazon Web Services S3 (Tenant Deployment)
    /// </summary>
    [Display(Name = "AWS S3", Description = "Amazon Web Services üzerinde ölçeklenebilir bulut depolama.")]
    AmazonS3 = 2,

    /// <summary>
    /// Microsoft Azure Blob Storage (Tenant Deployment)
    /// </summary>
    [Display(Name = "Azure Blob", Description = "Microsoft Azure bulut ekosistemiyle entegre nesne depolama.")]
    AzureBlob = 3,

    /// <summary>
    /// Google Cloud Storage (Tenant Deployment)
    /// </summary>
    [Display(Name = "Google Cloud Storage", Description = "Google Cloud Platform altyapısında barındırılan depolama servisi.")]
    GoogleCloud = 4,

    /// <summary>
    /// Wasabi S3 Compatible Hot Cloud Storage (Tenant Deployment)
    /// </summary>
    [Display(Name = "Wasabi S3", Description = "S3 uyumlu, düşük maliyetli ve yüksek hızlı bulut depolama.")]
    Wasabi = 5,

    /// <summary>
    /// Backblaze B2 Cloud Storage (Tenant Deployment)
    /// </summary>
    [Display(Name = "Backblaze B2", Description = "S3 uyumlu, güvenilir ve uygun fiyatlı bulut yedekleme depolama.")]
    Backblaze = 6,

    /// <summary>
    /// Local Disk Mount or Network Attached Storage (NAS) (Tenant Deployment)
    /// </summary>
    [Display(Name = "Local Disk / NAS", Description = "Ağ üzerindeki bir depolama birimi (NAS) veya sunucunun yerel disk alanı.")]
    LocalStorage = 7,
    
    /// <summary>
    /// Tenant's Corporate Microsoft OneDrive Storage (Tenant Deployment)
    /// </summary>
    [Display(Name = "OneDrive Business", Description = "Microsoft 365 kurumsal depolama alanı entegrasyonu.")]
    OneDrive = 8,
    
    /// <summary>
    /// Tenant's Corporate Google Drive Storage (Tenant Deployment)
    /// </summary>
    [Display(Name = "Google Drive", Description = "Google Workspace bulut depolama entegrasyonu.")]
    GoogleDrive = 9,
    
    /// <summary>
    /// WebDAV (Web-based Distributed Authoring and Versioning) Server (Nextcloud / OwnCloud) (Tenant Deployment)
    /// </summary>
    [Display(Name = "WebDAV Server", Description = "HTTP tabanlı dosya yönetim protokolü (Nextcloud, OwnCloud veya özel sunucular).")]
    WebDav = 10,
    
    /// <summary>
    /// Tenant's User Active Directory / LDAP database (For user-level file access - Corporate SAML/LDAP Tenant Deployment)
    /// </summary>
    [Display(Name = "LDAP / Active Directory", Description = "Kurumsal dizin servisleri üzerinden kullanıcı odaklı dosya erişim yönetimi.")]
    Ldap = 11
}
