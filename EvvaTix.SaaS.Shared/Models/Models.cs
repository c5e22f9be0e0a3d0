namespace EvvaTix.SaaS.Shared.Models
{
    // Imported by DTOs/Supports; holds no types yet.
}
