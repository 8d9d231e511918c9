/*
 * Plain data shapes exchanged with the identity and application API: user and role list rows, the
 * user and role edit forms, the signed-in user's short profile, the login answer and the
 * application and domain tree. They carry no logic. Newtonsoft fills and writes them by property
 * name, so renaming a property changes the JSON field it matches.
 */
namespace LormeTix.Modules.Identity.Application.DTO.View
{
    public class GetRolesDto
    {
        /// <summary>
        /// Id is a string here while RoleDto.Id is a long, so a role row's Id has to become a long
        /// before it can be passed to GetRole.
        /// </summary>
        public string Id { get; set; } = "";
        public string? Name { get; set; }
    }

    public class GetUserDto
    {
        public long Id { get; set; }
        public string? UserName { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
    }

    public class GetUserSimpleInfoDto
    {
        public string? UserName { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public Guid? ApplicationId { get; set; }
        public string DomainIds { get; set; } = "";
    }
}

namespace LormeTix.Modules.Identity.Application.DTO.Edit
{
    public class RoleDto
    {
        public long Id { get; set; }
        public string? DisplayName { get; set; }
        public List<RolePermissionDto> Permissions { get; set; } = new();
    }

    public class RolePermissionDto
    {
        public Guid Permission { get; set; }
    }

    public class UserDto
    {
        public long Id { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? UserName { get; set; }
        public List<long> UserRoleIds { get; set; } = new();
    }
}

namespace LormeTix.Modules.Identity.Domain.Models.Jwt
{
    public class AccessToken
    {
        /// <summary>
        /// These names keep the JSON field names of the login answer, which is why they are not in
        /// PascalCase.
        /// </summary>
        public string access_token { get; set; } = "";
        public string refresh_token { get; set; } = "";
        public string userInfo { get; set; } = "";
    }
}

namespace LormeTix.Framework.Modules.App.Application.DTO.View
{
    public class GetAllApplicationViewDTO
    {
        public Guid ApplicationId { get; set; }
        public List<GetDomainViewDTO> Domains { get; set; } = new();
    }

    public class GetDomainViewDTO
    {
        public Guid DomainId { get; set; }
    }
}
