/*
 * Client calls to the back-end's login, user, role and application endpoints. Each method builds a
 * relative URL, plus a JSON body for writes, and hands it to HttpRequestManager, which adds the
 * base address and bearer token. The answer text is then deserialized into a ServiceResult or a
 * DTO. A non-success HTTP status arrives as an exception thrown there, not as IsSuccess false.
 */
using Framework.Common;
using FrameworkPresentation.Shared;
using LormeTix.Framework.Modules.App.Application.DTO.View;
using LormeTix.Modules.Identity.Application.DTO.Edit;
using LormeTix.Modules.Identity.Application.DTO.View;
using LormeTix.Modules.Identity.Domain.Models.Jwt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace LormeTix.Modules.Identity.Presentation.Data
{
    public interface IAuthenticateManager
    {
        Task<ServiceResult<AccessToken>> Login(string user, string password);
    }

    public class AuthenticateManager : IAuthenticateManager
    {
        /// <summary>
        /// The JSON body is {UserName, Password}, and the empty query string leaves the URL as is.
        /// </summary>
        public async Task<ServiceResult<AccessToken>> Login(string user, string password) =>
            JsonConvert.DeserializeObject<ServiceResult<AccessToken>>(await HttpRequestManager.PutPostQuery(RequestType.Post, "api/Authenticate/Login",
                Json(new { UserName = user, Password = password }), default, ""))!;

        internal static HttpContent Json(object value) => new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
    }

    public class UserManager
    {
        /// <summary>
        /// sortBy goes into the query unescaped, and bool formatting writes asc as True or False.
        /// For example, page 2, size 10, sortBy UserName, asc true and id 0 give
        /// api/Users?page=2&amp;size=10&amp;sortBy=UserName&amp;asc=True&amp;id=0.
        /// </summary>
        public Task<ServiceResult<List<GetUserDto>>> GetAllUsers(int page, int size, string sortBy, bool asc, long id, CancellationToken cancellationToken = default) =>
            HttpRequestManager.GetQuery<ServiceResult<List<GetUserDto>>>($"api/Users?page={page}&size={size}&sortBy={sortBy}&asc={asc}&id={id}", cancellationToken);

        public Task<UserDto> GetUser(long id, CancellationToken cancellationToken = default) =>
            HttpRequestManager.GetQuery<UserDto>($"api/Users/{id}", cancellationToken);

        /// <summary>
        /// Posts a new user, puts any other; the password "``````" tells the API to keep the stored one.
        /// </summary>
        public async Task<ServiceResult<long>> CreateOrUpdateUser(UserDto user, string password, FormState formState, CancellationToken cancellationToken = default)
        {
            // Password is not a UserDto property, so the DTO is turned into a JSON object and the
            // field is added beside the others.
            var body = JObject.FromObject(user);
            body["Password"] = password;
            // Only FormState.New posts; Edit and Add both go out as a Put.
            return JsonConvert.DeserializeObject<ServiceResult<long>>(await HttpRequestManager.PutPostQuery(formState == FormState.New ? RequestType.Post : RequestType.Put,
                "api/Users", AuthenticateManager.Json(body), cancellationToken, ""))!;
        }

        /// <summary>
        /// The answer text is dropped, so failure shows only as the exception that a failing status
        /// throws.
        /// </summary>
        public Task DeleteUser(long id, CancellationToken cancellationToken) =>
            HttpRequestManager.DeleteQuery($"api/Users/{id}", cancellationToken);

        public Task<GetUserSimpleInfoDto> GetUserSimpleInfo(CancellationToken cancellationToken) =>
            HttpRequestManager.GetQuery<GetUserSimpleInfoDto>("api/Users/SimpleInfo", cancellationToken);
    }

    public class RoleManager
    {
        public Task<ServiceResult<List<GetRolesDto>>> GetAllRoles(int page, int size, string sortBy, bool asc, long id, CancellationToken cancellationToken = default) =>
            HttpRequestManager.GetQuery<ServiceResult<List<GetRolesDto>>>($"api/Roles?page={page}&size={size}&sortBy={sortBy}&asc={asc}&id={id}", cancellationToken);

        public Task<RoleDto> GetRole(long id, CancellationToken cancellationToken = default) =>
            HttpRequestManager.GetQuery<RoleDto>($"api/Roles/{id}", cancellationToken);

        public Task DeleteRole(long id, CancellationToken cancellationToken) =>
            HttpRequestManager.DeleteQuery($"api/Roles/{id}", cancellationToken);
    }
}

namespace App.Presentation.Data
{
    public class ApplicationManager
    {
        /// <summary>
        /// A null applicationId gives an empty applicationId=, and a null or empty list gives an
        /// empty domainIds=. Two ids are sent unescaped as first,second.
        /// </summary>
        public Task<ServiceResult<List<GetAllApplicationViewDTO>>> GetAllApplicationView(Guid? applicationId, List<Guid>? domainIds, CancellationToken cancellationToken) =>
            HttpRequestManager.GetQuery<ServiceResult<List<GetAllApplicationViewDTO>>>(
                $"api/Applications?applicationId={applicationId}&domainIds={string.Join(",", domainIds ?? new List<Guid>())}", cancellationToken);
    }
}
