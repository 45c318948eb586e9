/*
 * Implements four service interfaces over HTTP by handing each call to Refit. Each implementation
 * class keeps the HttpClient and IRequestBuilder passed to its constructor. Every interface method
 * packs its arguments into an object array, asks the builder for the request function matching its
 * method name and parameter types, runs that function against the client and awaits the Task it
 * returns, cast to the interface's return type. The empty module initializer keeps the nested
 * classes from being trimmed. Each method exists twice, as a public member and as an explicit
 * interface member, with the same body.
 */
namespace Refit.Implementation;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[BeltaBexRefitInternalGenerated.Preserve]
[global::System.Reflection.Obfuscation(Exclude=true)]
[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
static partial class Generated
{
    /// <summary>
    /// Runs once when the module loads. The body does nothing; the DynamicDependency attribute asks
    /// the trimmer to keep all members of the type named Generated in the BeltaBex assembly, so its
    /// nested classes survive trimming even though no code here constructs them.
    /// </summary>
    [global::System.Runtime.CompilerServices.ModuleInitializerAttribute]
    [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, "Generated", "BeltaBex")]
    public static void Initialize()
    {
    }
    /// <summary>
    /// Implements IDataService; its one method takes no arguments and yields a DataResponse.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [BeltaBexRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    class BeltaBexServicesIDataService: global::BeltaBex.Services.IDataService
    {
        /// <summary>
        /// Supplies the request function for each call; one builder serves every method on this
        /// instance.
        /// </summary>
        readonly IRequestBuilder requestBuilder;
        /// <summary>
        /// Nullable in type only: the constructor assigns it from a non-nullable parameter, which
        /// the Client! uses below rely on.
        /// </summary>
        public global::System.Net.Http.HttpClient? Client {get;}
        public BeltaBexServicesIDataService(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }
        public async global::System.Threading.Tasks.Task<global::BeltaBex.Responses.DataResponse> GetData()
        {
            // Empty because GetData has no parameters; the array order must match the type list
            // passed to the builder.
            var arguments = global::System.Array.Empty<object>();
            // The method name and an empty type array pick the interface method; the function is
            // looked up again on every call, as nothing here caches it.
            var func = requestBuilder.BuildRestResultFuncForMethod("GetData", []);
            try
            {
                // The function returns object, so the cast assumes Refit built it for
                // Task<DataResponse>. ConfigureAwait(false) lets the continuation run off the
                // caller's context.
                return await ((global::System.Threading.Tasks.Task<global::BeltaBex.Responses.DataResponse>)(func(Client!, arguments))).ConfigureAwait(false);
            }
            catch (global::System.Exception ex)
            {
                // Rethrows, so failures from building or sending the request reach the caller.
                throw ex;
            }
        }
        /// <summary>
        /// Explicit interface member: calls made through IDataService land here, while the public
        /// method above is reached only through the class type.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::BeltaBex.Responses.DataResponse> global::BeltaBex.Services.IDataService.GetData()
        {
            var arguments = global::System.Array.Empty<object>();
            var func = requestBuilder.BuildRestResultFuncForMethod("GetData", []);
            try
            {
                return await ((global::System.Threading.Tasks.Task<global::BeltaBex.Responses.DataResponse>)(func(Client!, arguments))).ConfigureAwait(false);
            }
            catch (global::System.Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Implements IRefreshTokenService; Refresh sends a RefreshTokenRequest and yields the
    /// AuthenticatedUserResponse shape that UserToken.Bind accepts.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [BeltaBexRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    class BeltaBexServicesIRefreshTokenService: global::BeltaBex.Services.IRefreshTokenService
    {
        readonly IRequestBuilder requestBuilder;
        public global::System.Net.Http.HttpClient? Client {get;}
        public BeltaBexServicesIRefreshTokenService(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }
        public async global::System.Threading.Tasks.Task<global::BeltaBex.Responses.AuthenticatedUserResponse> Refresh(global::BeltaBex.Requests.RefreshTokenRequest request)
        {
            // One element per parameter, in declaration order, so request sits at position 0.
            var arguments = new object[] { request };
            // The type array tells overloads of Refresh apart and must list RefreshTokenRequest to
            // line up with the arguments.
            var func = requestBuilder.BuildRestResultFuncForMethod("Refresh", [typeof(global::BeltaBex.Requests.RefreshTokenRequest)]);
            try
            {
                return await ((global::System.Threading.Tasks.Task<global::BeltaBex.Responses.AuthenticatedUserResponse>)(func(Client!, arguments))).ConfigureAwait(false);
            }
            catch (global::System.Exception ex)
            {
                throw ex;
            }
        }
        async global::System.Threading.Tasks.Task<global::BeltaBex.Responses.AuthenticatedUserResponse> global::BeltaBex.Services.IRefreshTokenService.Refresh(global::BeltaBex.Requests.RefreshTokenRequest request)
        {
            var arguments = new object[] { request };
            var func = requestBuilder.BuildRestResultFuncForMethod("Refresh", [typeof(global::BeltaBex.Requests.RefreshTokenRequest)]);
            try
            {
                return await ((global::System.Threading.Tasks.Task<global::BeltaBex.Responses.AuthenticatedUserResponse>)(func(Client!, arguments))).ConfigureAwait(false);
            }
            catch (global::System.Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Implements IRegisterUserService; Register returns a plain Task, so no response body becomes
    /// a value.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [BeltaBexRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    class BeltaBexServicesIRegisterUserService: global::BeltaBex.Services.IRegisterUserService
    {
        readonly IRequestBuilder requestBuilder;
        public global::System.Net.Http.HttpClient? Client {get;}
        public BeltaBexServicesIRegisterUserService(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }
        public async global::System.Threading.Tasks.Task Register(global::BeltaBex.Requests.RegisterUserRequest registerUserRequest)
        {
            var arguments = new object[] { registerUserRequest };
            var func = requestBuilder.BuildRestResultFuncForMethod("Register", [typeof(global::BeltaBex.Requests.RegisterUserRequest)]);
            try
            {
                 // Cast to the non-generic Task and awaited for completion only; a failed request
                 // faults this await.
                 await ((global::System.Threading.Tasks.Task)(func(Client!, arguments))).ConfigureAwait(false);
            }
            catch (global::System.Exception ex)
            {
                throw ex;
            }
        }
        async global::System.Threading.Tasks.Task global::BeltaBex.Services.IRegisterUserService.Register(global::BeltaBex.Requests.RegisterUserRequest registerUserRequest)
        {
            var arguments = new object[] { registerUserRequest };
            var func = requestBuilder.BuildRestResultFuncForMethod("Register", [typeof(global::BeltaBex.Requests.RegisterUserRequest)]);
            try
            {
                 await ((global::System.Threading.Tasks.Task)(func(Client!, arguments))).ConfigureAwait(false);
            }
            catch (global::System.Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Implements ILoginUserService from the LoginUser namespace; Login yields the same
    /// AuthenticatedUserResponse as Refresh.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [BeltaBexRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    class BeltaBexServicesLoginUserILoginUserService: global::BeltaBex.Services.LoginUser.ILoginUserService
    {
        readonly IRequestBuilder requestBuilder;
        public global::System.Net.Http.HttpClient? Client {get;}
        public BeltaBexServicesLoginUserILoginUserService(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }
        public async global::System.Threading.Tasks.Task<global::BeltaBex.Responses.AuthenticatedUserResponse> Login(global::BeltaBex.Requests.LoginUserRequest loginUserRequest)
        {
            var arguments = new object[] { loginUserRequest };
            var func = requestBuilder.BuildRestResultFuncForMethod("Login", [typeof(global::BeltaBex.Requests.LoginUserRequest)]);
            try
            {
                return await ((global::System.Threading.Tasks.Task<global::BeltaBex.Responses.AuthenticatedUserResponse>)(func(Client!, arguments))).ConfigureAwait(false);
            }
            catch (global::System.Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Explicit interface member reached through ILoginUserService; it repeats the public Login
        /// body.
        /// </summary>
        async global::System.Threading.Tasks.Task<global::BeltaBex.Responses.AuthenticatedUserResponse> global::BeltaBex.Services.LoginUser.ILoginUserService.Login(global::BeltaBex.Requests.LoginUserRequest loginUserRequest)
        {
            var arguments = new object[] { loginUserRequest };
            var func = requestBuilder.BuildRestResultFuncForMethod("Login", [typeof(global::BeltaBex.Requests.LoginUserRequest)]);
            try
            {
                return await ((global::System.Threading.Tasks.Task<global::BeltaBex.Responses.AuthenticatedUserResponse>)(func(Client!, arguments))).ConfigureAwait(false);
            }
            catch (global::System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
