using System;
using System.Security;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace SandboxExceptions
{
    [Serializable]
    class SandboxException :
    Exception,
    ISerializable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SandboxException(String appDomainName, Exception innerException)
            : base(appDomainName + ": " + (innerException == null ? String.Empty : innerException.Message), innerException)
        {
            this.appDomainName = appDomainName;
            this.module = innerException == null ? null : innerException.Source;
        }

        #region AppDomainName
        String appDomainName;
        public String AppDomainName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return appDomainName;
            }
        }
        #endregion

        String module;
        public String Module
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return module;
            }
        }
        #region GetObjectData
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISerializable.GetObjectData(
        SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("AppDomainName",
                       this.appDomainName,
                       typeof(String));

            info.AddValue("Module", this.module,
                       typeof(String));
        }
        #endregion
    }
}
