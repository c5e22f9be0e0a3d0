/*
 * Login, password change and user data shapes, all declared without members.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Identities;

public class LoginRequestDto { }
public class LoginResponseDto { }
public class ChangePasswordRequestDto { }
public class UserProfileDto { }
public class ResellerUserDto { }
public class TenantUserDto { }
