/*
 * Builds the installer's Autofac container and opens a lifetime scope from it. Register maps each
 * type to itself, to one interface or to all its interfaces, and marks shared services with
 * SingleInstance. Services without it get Autofac's default of a new instance per resolve. The
 * built container is stored in the static _container. RegisterAndBeginLifetimeScope calls Register
 * before BeginLifetimeScope, so each call builds and stores a new container.
 */
using Autofac;
using Autofac.Core;
using Autofac.Features.AttributeFilters;
using Core;
using Core.Cim;
using Core.Config;
using Core.DowngradeGuard;
using Core.DriverInjection;
using Core.Dism;
using Core.EmbeddedResources;
using Core.Hardware;
using Core.Inf;
using Core.Platform;
using Core.SystemApi;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.Cim;
using Interfaces.Core.Inf;
using Interfaces.Core.Platform;
using Interfaces.Core.SystemApi;
using Interfaces.Enums;
using Interfaces.SetupProcedures;
using Interfaces.ViewModels;
using SetupTSE.SetupProcedures;
using System;
using Tools;
using ILogger = NLog.ILogger;
using NLog;
using Core.Driver;

namespace SetupTSE
{
    public static class AutofacConfiguration
    {
        private static IContainer _container;

        private static void Register()
        {
            var builder = new ContainerBuilder();

            // The splash image name goes only to a string constructor parameter named
            // resourceName; other parameters are resolved normally.
            builder.RegisterType<SplashScreen>().AsSelf().WithParameter(new ResolvedParameter(
                    (pi, ctx) => pi.ParameterType == typeof(string) && pi.Name == "resourceName",
                    (pi, ctx) => "SetupTSE.splash.png")).SingleInstance();
            builder.Register(l => LogManager.GetCurrentClassLogger()).As<ILogger>();
            builder.RegisterType<SecureDirectory>().AsImplementedInterfaces();
            builder.RegisterType<RebootPendingApi>().AsImplementedInterfaces();
            builder.RegisterType<FileSystem>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CimHelper>().As<ICimHelper>().SingleInstance();
            builder.RegisterType<SetupModel>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<EmbeddedResourceExtractor>().AsImplementedInterfaces();
            builder.RegisterType<LicenseLoader>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<NewdevLibWrapper>().AsImplementedInterfaces();
            builder.RegisterType<DriverInstaller>().AsImplementedInterfaces();
            builder.RegisterType<DismApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DriverInjector>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DriverRepository>().AsImplementedInterfaces().SingleInstance();
            // InfTargetOsVersion can not be SingleInstance because is not stateless, uses TypedAs<string>.
            builder.Register<IInfTargetOsVersion>((c, p) => new InfTargetOsVersion(p.TypedAs<string>())).As<IInfTargetOsVersion>();
            builder.RegisterType<InfParser>().AsImplementedInterfaces();
            builder.RegisterType<InfRepository>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<HardwareChecker>().AsImplementedInterfaces();
            builder.RegisterType<InfChecker>().AsImplementedInterfaces();
            builder.RegisterType<BaseSetupProcedureMethods>().AsImplementedInterfaces();
            // Registered only under the DriverSetup key, so it resolves as ISetupProcedure by that
            // key but not by its interfaces. ExtractDriversSetupProcedure below is reachable both
            // ways.
            builder.RegisterType<DriverSetupProcedure>().Keyed<ISetupProcedure>(SetupProcedure.DriverSetup);
            builder.RegisterType<ExtractDriversSetupProcedure>().AsImplementedInterfaces()
                .Keyed<ISetupProcedure>(SetupProcedure.ExtractDriver);
            builder.RegisterType<RegistryApi>().AsImplementedInterfaces();
            builder.RegisterType<RegDowngradeGuard>().AsImplementedInterfaces();
            builder.RegisterType<PlatformConfiguration>().AsImplementedInterfaces().SingleInstance();
            // Attribute filtering lets key filter attributes on its constructor parameters select
            // the keyed ISetupProcedure registrations above.
            builder.RegisterType<SetupProceduresRepository>().WithAttributeFiltering().AsImplementedInterfaces();
            builder.RegisterType<GlobalAtomApi>().AsImplementedInterfaces();
            builder.RegisterType<RebootPendingApi>().AsImplementedInterfaces();
            builder.RegisterType<SystemRestartApi>().AsImplementedInterfaces();
            builder.RegisterType<ErrorCodesHandler>().AsImplementedInterfaces();

            builder.Register(c => PackageVersions.KitVersion).As<Version>();
            // Read from the IPlatformConfiguration singleton on each resolve, so it reflects that
            // object's state at resolve time.
            builder.Register(c => c.Resolve<IPlatformConfiguration>().VersionChange).As<VersionChange>();

            builder.RegisterType<Config>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<SetupConfig>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterModule(new ViewModelsAutofacModule());

            // A singleton built on first resolve, which must pass an IMainViewModel as a typed
            // parameter. Its SwitchStep and InvokeApplicationClose methods go to WizardRouter as
            // delegates, and parameters passed on later resolves are ignored.
            builder.Register((c, p) =>
            {
                var errorCodesHandler = c.Resolve<IErrorCodesHandler>();
                var view = p.TypedAs<IMainViewModel>();

                return new WizardRouter(errorCodesHandler, view.SwitchStep, view.InvokeApplicationClose);
            }).AsImplementedInterfaces().SingleInstance();

            // Each factory captures the IFileSystem resolved along with the factory. FileSystem is
            // a singleton, so every SecureFile and SecureDirectory these factories create shares
            // one instance.
            builder.Register<Func<string, ISecureFile>>(c =>
            {
                var fileSystem = c.Resolve<IFileSystem>();
                return file => new SecureFile(fileSystem, file);
            });
            builder.Register<Func<string, ISecureDirectory>>(c =>
            {
                var fileSystem = c.Resolve<IFileSystem>();
                return dir => new SecureDirectory(fileSystem, dir);
            });
            builder.Register<Func<ISecureDirectory>>(c =>
            {
                var fileSystem = c.Resolve<IFileSystem>();
                return () => new SecureDirectory(fileSystem);
            });

            _container = builder.Build();
        }

        public static ILifetimeScope RegisterAndBeginLifetimeScope()
        {
            Register();
            return _container.BeginLifetimeScope();
        }
    }
}
