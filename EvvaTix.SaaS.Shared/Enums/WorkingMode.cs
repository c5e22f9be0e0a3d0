/*
 * Switches between sandbox and production. Test is 0, so an unset mode falls back to test rather
 * than live.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Shared.Enums;

public enum WorkingMode
{
    [Display(Name = "Test Modu (Sandbox)", Description = "Sistemin deneme ve entegrasyon aşamasında olduğu, gerçek finansal etki yaratmayan mod.")]
    Test = 0,

    [Display(Name = "Canlı Mod (Production)", Description = "Sistemin gerçek veriler ve finansal işlemlerle aktif olarak çalıştığı mod.")]
    Live = 1
}
