namespace PELDEBEX.Library.WindowsService
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class StringResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELDEBEX.Library.WindowsService.StringResources", typeof(StringResources).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }

            set
            {
                resourceCulture = value;
            }
        }

        internal static string Message_EstimateTime_OutOfRange
        {
            get
            {
                return ResourceManager.GetString("Message_EstimateTime_OutOfRange", resourceCulture);
            }
        }

        internal static string Message_OverTime
        {
            get
            {
                return ResourceManager.GetString("Message_OverTime", resourceCulture);
            }
        }

        internal static string Message_StartException
        {
            get
            {
                return ResourceManager.GetString("Message_StartException", resourceCulture);
            }
        }

        internal static string Message_StartExceptionWithMessage
        {
            get
            {
                return ResourceManager.GetString("Message_StartExceptionWithMessage", resourceCulture);
            }
        }

        internal static string Message_StartFailed
        {
            get
            {
                return ResourceManager.GetString("Message_StartFailed", resourceCulture);
            }
        }

        internal static string Message_StartRemotingFailed
        {
            get
            {
                return ResourceManager.GetString("Message_StartRemotingFailed", resourceCulture);
            }
        }

        internal static string Message_StartRemotingService
        {
            get
            {
                return ResourceManager.GetString("Message_StartRemotingService", resourceCulture);
            }
        }

        internal static string Message_StartService
        {
            get
            {
                return ResourceManager.GetString("Message_StartService", resourceCulture);
            }
        }

        internal static string Message_StopException
        {
            get
            {
                return ResourceManager.GetString("Message_StopException", resourceCulture);
            }
        }

        internal static string Message_StopExceptionWithMessage
        {
            get
            {
                return ResourceManager.GetString("Message_StopExceptionWithMessage", resourceCulture);
            }
        }

        internal static string Message_StopRemotingService
        {
            get
            {
                return ResourceManager.GetString("Message_StopRemotingService", resourceCulture);
            }
        }

        internal static string Message_StopService
        {
            get
            {
                return ResourceManager.GetString("Message_StopService", resourceCulture);
            }
        }
    }
}
