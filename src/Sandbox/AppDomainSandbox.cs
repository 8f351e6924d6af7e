using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Net;
using SandboxExceptions;


namespace Sandbox
{
    static class AppDomainSandbox
    {
        internal enum TrustLevel
        {
            Fullest,
            Safer,
            Default,
            Nothig,
            Trusted
        }

        #region SandboxLoader
        internal class SandboxLoader : MarshalByRefObject

        {
            private static object syncRoot;
            private static AssemblyIndex assemblyIndex;
            [MethodImpl(MethodImplOptions.NoInlining)]
            static void EnsureIndex()
            {
                if (assemblyIndex == null)
                {
                    lock (syncRoot)
                    {
                        if (assemblyIndex == null)
                        {
                            assemblyIndex = new AssemblyIndex();
                        }
                    }
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public SandboxLoader()
            {
                EnsureIndex();
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private Assembly ResolveAssembly(Object sender, ResolveEventArgs args)
            {
                foreach(Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if(loaded.FullName == args.Name)
                        return loaded;
                }
                String path = null;
                assemblyIndex.TryGetValue(args.Name, out path);
                if(path == null)
                    return null;
                Assembly result;
                try
                {
                    using(FileStream stream = File.OpenRead(path))
                    {
                        using(BinaryReader reader = new BinaryReader(stream))
                        {
                            result = Assembly.Load(reader.ReadBytes(
                            (int)reader.BaseStream.Length));
                        }
                    }
                }
                catch(Exception)
                {
                    try
                    {
                        result = Assembly.LoadFile(path);
                    }
                    catch
                    {
                        return null;
                    }
                }
                return result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override Object InitializeLifetimeService()
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            static SandboxLoader()
            {
                AppStartup.Bootstrap.Initialize();
                syncRoot = new Object();
            }
            #region AssemblyIndex
            class AssemblyIndex : Dictionary<String, String>
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                public AssemblyIndex()
                {
                    AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
                    IndexDirectoryTree(Path.Combine(setup.ApplicationBase, setup.PrivateBinPath ?? String.Empty));
                    IndexDirectory(Path.GetDirectoryName(typeof(AssemblyIndex).Assembly.Location));
                }

                #region IndexDirectory
                [MethodImpl(MethodImplOptions.NoInlining)]
                private void IndexDirectory(String directory)
                {
                    try
                    {
                    	String fullName;
                        foreach(String file in Directory.GetFiles(directory, "*.dll"))
                        {
                            try
                            {
                                fullName = AssemblyName.GetAssemblyName(file).FullName;
                                if (!ContainsKey(fullName))
                                    Add(fullName, file);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                #endregion

                #region IndexDirectoryTree
                [MethodImpl(MethodImplOptions.NoInlining)]
                private void IndexDirectoryTree(String directory)
                {
                    try
                    {
                        String[] subdirectories = Directory.GetDirectories(directory);
                        for(int i = 0; i < subdirectories.Length; i++)
                        {
                            String subdirectory = subdirectories[i];
                            IndexDirectoryTree(subdirectory);
                        }
                    }
                    catch
                    {
                    }
                    IndexDirectory(directory);
                }
                #endregion
            }
            #endregion
        }
        #endregion
    	
        private static Dictionary<String, AppDomain>
        domains;


        #region ResolvePermissionSet
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SecurityCritical]
        [SecurityTreatAsSafe]
        internal static PermissionSet ResolvePermissionSet(Object name)
        {
            new SecurityPermission(
            SecurityPermissionFlag.ControlPolicy).Assert();
            Boolean found = false;
            PermissionSet result = new PermissionSet(PermissionState.Unrestricted);
            IEnumerator levels = SecurityManager.PolicyHierarchy();
            while(levels.MoveNext())
            {
                PermissionSet named = (levels.Current as PolicyLevel).GetNamedPermissionSet((String)name);
                if(named != null)
                {
                    found = true;
                    result = result.Intersect(named);
                }
            }
            if(result == null || !found)
                return new PermissionSet(PermissionState.None);
            return new NamedPermissionSet((String)name, result);
        }
        #endregion

        #region GetPermissionSet
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SecurityCritical]
        [SecurityTreatAsSafe]
        internal static PermissionSet GetPermissionSet(TrustLevel level)
        {
            ApplicationTrust trust = null;
            try
            {
                trust = (ApplicationTrust)
                AppDomain.CurrentDomain.ApplicationTrust;
            }
            catch(NotImplementedException)
            {
                // Mono has no ApplicationTrust: the policy below resolves the grant set instead
            }
            String name;
            if(level == TrustLevel.Fullest)
            {
                if(trust != null)
                {
                    PermissionSet granted = trust.DefaultGrantSet.PermissionSet;
                    return new PermissionSet(granted);
                }
                else
                {
                    PermissionSet resolved = SecurityManager.ResolvePolicy(
                     AppDomain.CurrentDomain.Evidence);
                    return new PermissionSet(resolved);
                }
            }
            if(level == TrustLevel.Safer)
            {
                name = "Internet";
                return ResolvePermissionSet(name);
            }
            if(level == TrustLevel.Default)
            {
                name = "LocalIntranet";
                return ResolvePermissionSet(name);
            }
            if(level == TrustLevel.Nothig)
            {
                name = "Nothing";
                return ResolvePermissionSet(name);
            }
            
            throw new ArgumentOutOfRangeException(
            "protection");
        }
        #endregion
        #region GetStrongName
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SecurityCritical]
        [SecurityTreatAsSafe]
        internal static StrongName GetStrongName(Object assembly)
        {
            FileIOPermission permission = new FileIOPermission(PermissionState.None);
            permission.AllLocalFiles = FileIOPermissionAccess.PathDiscovery;
            permission.Assert();
            AssemblyName name = ((Assembly)assembly).GetName();
            CodeAccessPermission.RevertAssert();
            Byte[] publicKey = name.GetPublicKey();
            if(publicKey != null && publicKey.Length != 0)
            {
                StrongNamePublicKeyBlob blob;
                blob = new StrongNamePublicKeyBlob(publicKey);
                return new StrongName(blob, name.Name, name.Version);
            }
            throw new InvalidOperationException(
            "Unable to determine the public key of the assembly. " +
            "Unable to create StrongName.");
        }
        #endregion

        #region CreateSandbox


        [MethodImpl(MethodImplOptions.NoInlining)]
        [SecurityCritical]
        [SecurityTreatAsSafe]
        internal static AppDomain CreateSandbox(object path,
            TrustLevel trustLevel)
        {

            System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.
            GetEntryAssembly();
            AppDomain domain = null;
            try
            {
                PermissionSet permissions = GetPermissionSet(trustLevel);
                PolicyLevel policy = PolicyLevel.CreateAppDomainLevel();
                PolicyStatement statement = new PolicyStatement(permissions);
                UnionCodeGroup codeGroup = new UnionCodeGroup(
                new AllMembershipCondition(), statement);
                policy.RootCodeGroup = codeGroup;
                String directory = System.IO.Path.GetDirectoryName((String)path);
                permissions.AddPermission(new FileIOPermission(
                FileIOPermissionAccess.AllAccess, directory));
                permissions.AddPermission(new FileIOPermission(
                FileIOPermissionAccess.AllAccess,
                System.IO.Path.GetTempPath()));
                String parentDirectory = System.IO.Path.GetDirectoryName(directory);
                permissions.AddPermission(new FileIOPermission(
                FileIOPermissionAccess.Read |
                FileIOPermissionAccess.PathDiscovery, parentDirectory));
                String entryDirectory = System.IO.Path.GetDirectoryName(
                entryAssembly.Location);
                if(entryDirectory != parentDirectory)
                {
                    permissions.AddPermission(new FileIOPermission(
                    FileIOPermissionAccess.Read |
                    FileIOPermissionAccess.PathDiscovery, entryDirectory));
                }
                permissions.AddPermission(new FileIOPermission(
                FileIOPermissionAccess.Read |
                FileIOPermissionAccess.PathDiscovery,
                System.IO.Path.GetFullPath(System.IO.Path.Combine(
                Environment.GetFolderPath(
                Environment.SpecialFolder.System), @"System" +
                System.IO.Path.DirectorySeparatorChar +
                "Windows" + System.IO.Path.DirectorySeparatorChar +
                "win32k.sys"))));
                permissions.AddPermission(new UIPermission(
                PermissionState.Unrestricted));
                permissions.AddPermission(new WebPermission(
                PermissionState.Unrestricted));
                permissions.AddPermission(new EnvironmentPermission(
                PermissionState.Unrestricted));
                permissions.AddPermission(new FileIOPermission(FileIOPermissionAccess.PathDiscovery,
                Directory.GetCurrentDirectory()));
                permissions.AddPermission(new ReflectionPermission(
                PermissionState.Unrestricted));
                permissions.AddPermission(new SecurityPermission(
                SecurityPermissionFlag.ControlEvidence));
                permissions.AddPermission(new SecurityPermission(
                SecurityPermissionFlag.Execution));
                permissions.Assert();
                permissions.Demand();
                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase =
                System.IO.Path.GetDirectoryName(
                Path.GetDirectoryName((String)path));
                setup.PrivateBinPath =
                System.IO.Path.GetFileName(
                Path.GetDirectoryName((String)path));
                setup.PrivateBinPathProbe = "aa";
                List<StrongName> trustedAssemblies =
                    new List<StrongName>();
                foreach(Assembly assembly in
                AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        StrongName strongName =
                        AppDomainSandbox.GetStrongName(assembly);
                        trustedAssemblies.Add(strongName);
                    }
                    catch
                    {
                    }
                }
                string domainPrefix =
                "Mozilla Corporation Spot Checker ";
    
                {
                    Guid id = Guid.NewGuid();
                    domain =
                    AppDomain.CreateDomain(domainPrefix +
                    id.ToString(),
                    AppDomain.CurrentDomain.Evidence, setup, permissions,
                    trustedAssemblies.ToArray());
                    Type loaderType = typeof(
                    AppDomainSandbox.SandboxLoader);
                    ObjectHandle handle =
                    Activator.CreateInstanceFrom(
                    domain,
                    loaderType.Assembly.Location,
                    loaderType.FullName);

                    handle.Unwrap();
                    lock(AppDomainSandbox.domains)
                    {
                        AppDomainSandbox.domains.
                        Add(domain.FriendlyName,
                           domain);
                    }
                    domain.AssemblyResolve += new ResolveEventHandler(
                    OnAssemblyResolve);
                    domain.UnhandledException += new
                    UnhandledExceptionEventHandler(OnUnhandledException);
                    domain.DomainUnload += new EventHandler(
                    OnDomainUnload);
                    CodeAccessPermission.RevertAssert();
                    return domain;
                }
            }
            catch
            {
                if(domain != null)
                    AppDomain.Unload(domain);
                throw;
            }
        }
        #endregion

        #region OnDomainUnload
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnDomainUnload(Object sender, Object args)
        {
        }
        #endregion

        #region OnUnhandledException
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnUnhandledException(Object sender, Object args)
        {
            if(!(((UnhandledExceptionEventArgs)args).ExceptionObject is
            SandboxException))
            {
                throw new SandboxException((sender as
                AppDomain).FriendlyName, ((UnhandledExceptionEventArgs)args).
                ExceptionObject as Exception);
            }
        }
        #endregion
        #region OnAssemblyResolve
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Assembly OnAssemblyResolve(Object sender, Object args)
        {
            return null;
        }
        #endregion

        #region UnloadSandbox
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnloadSandbox(object name)
        {
            if(name != null)
            {
                AppDomain found = null;
                lock(domains)
                {
                    if(domains.TryGetValue((String)name, out found))
                    {
                        domains.Remove((String)name);
                    }
                }
                if(found != null)
                {
                    AppDomain.Unload(found);
                }
                return;
            }
            AppDomain[] all;
            lock(domains)
            {
                all = new AppDomain[domains.Count];
                domains.Values.CopyTo(all, 0);
            }
            for(int i = 0; i < all.Length; i++)
            {
                AppDomain domain = all[i];
                try
                {
                    String friendlyName = domain.FriendlyName;
                    AppDomain.Unload(domain);
                    lock(domains)
                    {
                        domains.Remove(friendlyName);
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region UnloadAll
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnloadAll()
        {
            AppDomain[] copy;
            lock(domains)
            {

                copy = new AppDomain[domains.Count];
                domains.Values.CopyTo(copy, 0);
                domains.Clear();
            }
            for(int i = 0; i < copy.Length;
            i++)
            {
                AppDomain domain = copy[i];
                try
                {
                    AppDomain.Unload(domain);
                }
                catch
                {

                }
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AppDomainSandbox()
        {
            AppStartup.Bootstrap.Initialize();
            domains = new Dictionary<String, AppDomain>();
        }
    }
}
