/*
 * Builds the dependency-injection container for the design service. It registers two named HTTP
 * clients, the token, location, authentication, file and order services built on them, and one
 * shared retry policy. The constructor builds the container once and exposes it through Provider,
 * and disposing this wrapper releases it. Token, location and file-download traffic uses the proxy
 * client with URI resolution. IHttpSender instead uses a second client whose primary handler adds
 * authentication from IAuthenticationHttpService. The order services need an orders service taken
 * from the platform context.
 */
using System;
using System.Net.Http;
using LanlaZa.DentalManager.ExtensionAPI;
using LanlaZa.DentalManager.ExtensionAPI.Services;
using LanlaZa.DesignServiceApplication.HttpServices;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.HttpServices.RequestHandlers;
using LanlaZa.DesignServiceApplication.Integration;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;

namespace LanlaZa.DesignServiceApplication.Utils
{
    public class InternalServiceProvider : IDisposable
    {
        /// <summary>
        /// Set once by the constructor; disposing this wrapper disposes it together with the
        /// disposable services it created.
        /// </summary>
        public ServiceProvider Provider { get; private set; }

        
        public InternalServiceProvider(IContext platformContext, DesignServiceApplicationSettings settings)
        {
            Logger.Log.Debug("InitServiceProvider");
            Provider = InitServiceProvider(platformContext, settings);
        }
        
        private ServiceProvider InitServiceProvider(IContext platformContext, DesignServiceApplicationSettings settings)
        {
            var serviceCollection = new ServiceCollection();
            // Client for calls made without login: a resolve-URI handler plus a proxy-aware
            // primary handler, with failures retried by GetRetryPolicy.
            serviceCollection.AddHttpClient("ProxyWithResolveUriHandler")
                .ConfigureHttpMessageHandlerBuilder(messageHandlerBuilder =>
                {
                    messageHandlerBuilder.AdditionalHandlers.Add(new ResolveUriHttpMessageHandler());
                    messageHandlerBuilder.PrimaryHandler = HttpUtilities.CreateProxyClientHandler();
                })
                .AddPolicyHandler(GetRetryPolicy());

            serviceCollection.AddScoped<ITokenHttpService>(serviceProvider =>
            {
                // GetService returns null when nothing is registered, hence the ?. guard;
                // AddHttpClient above registers the factory, so a client is created here.
                var client = serviceProvider.GetService<IHttpClientFactory>()?.CreateClient("ProxyWithResolveUriHandler");
                return new TokenHttpService(new HttpSender(client));
            });
            
            serviceCollection.AddScoped<ILocationHttpService>(serviceProvider =>
            {
                var client = serviceProvider.GetService<IHttpClientFactory>()?.CreateClient("ProxyWithResolveUriHandler");
                return new LocationHttpService(new HttpSender(client));
            });
            
            serviceCollection.AddScoped<IAuthenticationHttpService>(serviceProvider =>
            {
                // Both dependencies come from the same provider passed to this factory, so they
                // share its scope.
                var locationService = serviceProvider.GetService<ILocationHttpService>();
                var tokenService = serviceProvider.GetService<ITokenHttpService>();
                
                var service = new AuthenticationHttpService(tokenService, locationService);
                // Persisted credentials and earlier auth results are loaded each time an instance
                // is created, so every new instance starts from the stored login state.
                var storedAuthCredentials = Utilities.GetAuthCredentials();
                var authResults = Utilities.GetAuthResults();
                // Try to add login details
                service.SetCredentialsAndAuthResultsFromStorage(storedAuthCredentials, authResults);
                return service;
            });
            
            serviceCollection.AddScoped<IDesignServiceAuthentication, DesignServiceAuthentication>();

            // Authenticated client: the primary handler wraps the proxy handler in
            // AuthenticationHttpMessageHandler, whose authentication service comes from the
            // provider the factory passes in when it builds the handler chain.
            serviceCollection.AddHttpClient("ClientWithAuthentication")
                .AddHttpMessageHandler(() => new ResolveUriHttpMessageHandler())
                .ConfigurePrimaryHttpMessageHandler(serviceProvider =>
                {
                    var authService = serviceProvider.GetService<IAuthenticationHttpService>();
                    return new AuthenticationHttpMessageHandler(authService, HttpUtilities.CreateProxyClientHandler());
                })
                .AddPolicyHandler(GetRetryPolicy());

            // File downloads go through the client without authentication.
            serviceCollection.AddScoped<IHttpFileLoader>(serviceProvider =>
            { 
                var client = serviceProvider.GetService<IHttpClientFactory>()?.CreateClient("ProxyWithResolveUriHandler");
                return new HttpFileLoader(client);
            });

            // The general-purpose sender uses the authenticated client, unlike the senders inside
            // the token and location services.
            serviceCollection.AddScoped<IHttpSender>(serviceProvider => 
            {
                var client = serviceProvider.GetService<IHttpClientFactory>()?.CreateClient("ClientWithAuthentication");
                return new HttpSender(client);
            });

            serviceCollection.AddScoped<IOrdersQuery, OrdersQuery>();
            serviceCollection.AddScoped<IOrdersCommand, OrdersCommand>();
            
            serviceCollection.AddScoped<IOrderService, OrderService>(serviceProvider =>
            {
                // The platform looks services up by the interface's GUID; if the context is null
                // or returns something else, this throws, but only when IOrderService, or
                // something that needs it such as IOrdersDownloader, is first resolved, not when
                // the container is built.
                if (platformContext?.GetService(typeof(IDentalOrdersService).GUID) is IDentalOrdersService dentalOrdersService)
                {
                    return new OrderService(dentalOrdersService);
                }
                throw new Exception("There is no DentalOrdersService registered");
            });
            
            serviceCollection.AddScoped<IOrdersDownloader, OrdersDownloader>(serviceProvider =>
            {
                var ordersQuery = serviceProvider.GetService<IOrdersQuery>();
                var ordersCommand = serviceProvider.GetService<IOrdersCommand>();
                var httpFileLoader = serviceProvider.GetService<IHttpFileLoader>();
                var orderService = serviceProvider.GetService<IOrderService>();
                // MaxDegreeOfParallelism is read from the settings object captured when the
                // container was built.
                return new OrdersDownloader(orderService, ordersQuery, ordersCommand, httpFileLoader, settings.MaxDegreeOfParallelism);
            });
            
            serviceCollection.AddScoped<IOrdersUploader, OrdersUploader>();

            return serviceCollection.BuildServiceProvider();
        }
        
        /// <summary>
        /// Retries network failures, 5xx and 408 responses (Polly's transient set) and 429 up to
        /// three times after the first attempt. Waits are 2^attempt seconds, so 2, 4 and 8 s, at
        /// most 14 s, before the last response or exception is returned.
        /// </summary>
        private IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
        {
            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .OrResult(msg => msg.StatusCode == (System.Net.HttpStatusCode)429)
                .WaitAndRetryAsync(3, retryAttempt => 
                    TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
        }

        public void Dispose()
        {
            Provider.Dispose();
        }
    }
}
