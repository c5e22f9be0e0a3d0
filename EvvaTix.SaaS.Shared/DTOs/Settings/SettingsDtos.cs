/*
 * Template, application and storage server data shapes, all declared without members.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Settings;

public class NotificationTemplateDto { }
public class PlatformApplicationCategoryDto { }
public class PlatformApplicationDto { }
public class StorageServerDto { }
public class StorageServerAnalysisDto { }
