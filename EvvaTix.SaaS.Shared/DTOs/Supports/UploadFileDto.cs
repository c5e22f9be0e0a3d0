/*
 * Upload file data shape; it declares no members.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Supports;

public class UploadFileDto { }
