// Stand-in for the identity back-end Web API: everything is kept in memory.
// Used for running and testing the app without the real identity service.
using System.IdentityModel.Tokens.Jwt;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

IdentityApi.Build(args).Run();

public static class IdentityApi
{
    const string KeepPassword = "``````";
    static readonly Guid AppId = Guid.Parse("3f2b8c1e-5a4d-4e7b-9c61-2d8e0f7a4b19");
    static readonly Guid DomainId = Guid.Parse("a7c4e2d9-1b3f-4a6e-8d52-6f0e9b3c7a14");

    public static WebApplication Build(string[] args)
    {
        var b = WebApplication.CreateBuilder(args);
        var cfg = b.Configuration;
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(cfg["Jwt:Key"]!));
        b.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
        {
            o.MapInboundClaims = false;
            o.TokenValidationParameters = new()
            {
                IssuerSigningKey = key, ValidateIssuerSigningKey = true, ValidateLifetime = true,
                ValidateIssuer = false, ValidateAudience = false
            };
        });
        b.Services.AddAuthorization();
        b.Services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
        var app = b.Build();
        app.UseCors();
        app.UseAuthentication();
        app.UseAuthorization();

        var gate = new object();
        var users = new List<User> { new() { Id = 1, UserName = cfg["Admin:UserName"]!, Password = cfg["Admin:Password"]!,
            FirstName = "مدیر", LastName = "سیستم", IsAdmin = true, ApplicationId = AppId, DomainIds = DomainId.ToString() } };
        var roles = new List<Role>();
        long nextUser = 1, nextRole = 0;

        app.MapPost("api/Authenticate/Login", (LoginIn d) =>
        {
            lock (gate)
            {
                var u = users.FirstOrDefault(x => x.UserName == d.UserName && x.Password == d.Password);
                if (u == null) return new SR(false, null, "Invalid user name or password.", 0);
                var jwt = new JwtSecurityToken(claims: [new("sub", u.Id.ToString()), new("name", u.UserName),
                    new("admin", u.IsAdmin ? "true" : "false")], expires: DateTime.UtcNow.AddHours(8),
                    signingCredentials: new(key, SecurityAlgorithms.HmacSha256));
                var perms = roles.Where(r => u.UserRoleIds.Contains(r.Id)).SelectMany(r => r.Permissions).Distinct();
                return Ok(new AccessToken(new JwtSecurityTokenHandler().WriteToken(jwt), Guid.NewGuid().ToString(), string.Join(",", perms)));
            }
        });

        var api = app.MapGroup("api").RequireAuthorization();

        api.MapGet("Users/SimpleInfo", (ClaimsPrincipal p) =>
        {
            lock (gate)
            {
                var u = users.FirstOrDefault(x => x.Id.ToString() == p.FindFirstValue("sub"));
                return u == null ? Results.NotFound() : Results.Ok(new { u.UserName, u.FirstName, u.LastName, u.ApplicationId, u.DomainIds });
            }
        });

        api.MapGet("Applications", (string? applicationId, string? domainIds) =>
        {
            Guid? appId = Guid.TryParse(applicationId, out var g) ? g : null;
            var ids = domainIds?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var apps = new[] { AppId }.Where(a => appId == null || a == appId)
                .Select(a => new { applicationId = a, domains = new[] { DomainId }
                    .Where(d => ids == null || ids.Length == 0 || ids.Any(i => Guid.TryParse(i, out var x) && x == d))
                    .Select(d => new { domainId = d }).ToList() }).ToList();
            return new SR(true, apps, null, apps.Count);
        });

        api.MapGet("Users", (int page = 1, int size = 10, string? sortBy = null, bool asc = true, long id = 0) =>
        {
            lock (gate)
                return Page(users.Where(u => id <= 0 || u.Id == id).Select(u => new UserRow(u.Id, u.UserName, u.FirstName, u.LastName)), page, size, sortBy, asc);
        });

        api.MapGet("Users/{id:long}", (long id) =>
        {
            lock (gate)
            {
                var u = users.FirstOrDefault(x => x.Id == id);
                return u == null ? Results.NotFound() : Results.Ok(new { u.Id, u.FirstName, u.LastName, u.UserName, UserRoleIds = u.UserRoleIds.ToList() });
            }
        });

        api.MapPost("Users", (UserIn d) =>
        {
            lock (gate)
            {
                var u = new User { Id = ++nextUser, FirstName = d.FirstName, LastName = d.LastName, UserName = d.UserName,
                    Password = d.Password, UserRoleIds = d.UserRoleIds?.Distinct().ToList() ?? [] };
                users.Add(u);
                return Ok(u.Id);
            }
        });

        api.MapPut("Users", (UserIn d) =>
        {
            lock (gate)
            {
                var u = users.FirstOrDefault(x => x.Id == d.Id);
                if (u == null) return Results.NotFound();
                (u.FirstName, u.LastName, u.UserName) = (d.FirstName, d.LastName, d.UserName);
                u.UserRoleIds = d.UserRoleIds?.Distinct().ToList() ?? [];
                if (d.Password != KeepPassword) u.Password = d.Password;
                return Results.Ok(Ok(u.Id));
            }
        });

        api.MapDelete("Users/{id:long}", (long id) =>
        {
            lock (gate)
                return users.RemoveAll(x => x.Id == id) > 0 ? Results.Ok(Ok(id)) : Results.NotFound();
        });

        api.MapGet("Roles", (int page = 1, int size = 10, string? sortBy = null, bool asc = true, long id = 0) =>
        {
            lock (gate)
                return Page(roles.Where(r => id <= 0 || r.Id == id).Select(r => new RoleRow(r.Id.ToString(), r.DisplayName)), page, size, sortBy, asc);
        });

        api.MapGet("Roles/{id:long}", (long id) =>
        {
            lock (gate)
            {
                var r = roles.FirstOrDefault(x => x.Id == id);
                return r == null ? Results.NotFound() : Results.Ok(new RoleDto(r.Id, r.DisplayName, r.Permissions.Select(g => new Perm(g)).ToList()));
            }
        });

        api.MapPost("Roles", (RoleIn d) =>
        {
            lock (gate)
            {
                var r = new Role { Id = ++nextRole, DisplayName = d.RoleDto.DisplayName, Permissions = Perms(d.RoleDto) };
                roles.Add(r);
                return Ok(r.Id);
            }
        });

        api.MapPut("Roles", (RoleIn d) =>
        {
            lock (gate)
            {
                var r = roles.FirstOrDefault(x => x.Id == d.RoleDto.Id);
                if (r == null) return Results.NotFound();
                (r.DisplayName, r.Permissions) = (d.RoleDto.DisplayName, Perms(d.RoleDto));
                return Results.Ok(Ok(r.Id));
            }
        });

        api.MapDelete("Roles/{id:long}", (long id) =>
        {
            lock (gate)
            {
                if (roles.RemoveAll(x => x.Id == id) == 0) return Results.NotFound();
                foreach (var u in users) u.UserRoleIds.Remove(id);
                return Results.Ok(Ok(id));
            }
        });

        return app;
    }

    static SR Ok(object? result) => new(true, result, null, 0);

    static List<Guid> Perms(RoleDto d) => d.Permissions?.Select(p => p.Permission).Distinct().ToList() ?? [];

    static SR Page<T>(IEnumerable<T> rows, int page, int size, string? sortBy, bool asc)
    {
        var all = rows.ToList();
        var prop = string.IsNullOrEmpty(sortBy) ? null : typeof(T).GetProperty(sortBy, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
        IEnumerable<T> q = prop == null ? all : asc ? all.OrderBy(x => prop.GetValue(x)) : all.OrderByDescending(x => prop.GetValue(x));
        return new(true, q.Skip(Math.Max(0, (page - 1) * size)).Take(size).ToList(), null, all.Count);
    }
}

class User
{
    public long Id;
    public string UserName = "", FirstName = "", LastName = "", Password = "", DomainIds = "";
    public List<long> UserRoleIds = [];
    public Guid? ApplicationId;
    public bool IsAdmin;
}

class Role
{
    public long Id;
    public string DisplayName = "";
    public List<Guid> Permissions = [];
}

record SR(bool IsSuccess, object? Result, string? ErrorMessage, int Total);
record AccessToken(string access_token, string refresh_token, string userInfo);
record LoginIn(string UserName, string Password);
record UserIn(long Id, string FirstName, string LastName, string UserName, string Password, List<long>? UserRoleIds);
record UserRow(long Id, string UserName, string FirstName, string LastName);
record RoleRow(string Id, string Name);
record Perm(Guid Permission);
record RoleDto(long Id, string DisplayName, List<Perm>? Permissions);
record RoleIn(RoleDto RoleDto);
