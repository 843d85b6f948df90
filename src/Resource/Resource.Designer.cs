namespace GarsaVik.Resource
{
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource()
        {
        }

        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GarsaVik.Resource.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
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

        /// <summary>
        ///   查找类似 上传数据完毕,有数据 将被传输 的本地化字符串。
        /// </summary>
        internal static string CompleteTransfer
        {
            get
            {
                return ResourceManager.GetString("CompleteTransfer", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 连接设备失败，请确保连接了正确的电子秤 的本地化字符串。
        /// </summary>
        internal static string ConnectError
        {
            get
            {
                return ResourceManager.GetString("ConnectError", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 找不到数据目录: {0} 的本地化字符串。
        /// </summary>
        internal static string DirectoryError
        {
            get
            {
                return ResourceManager.GetString("DirectoryError", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 找不到数据文件: {0}\{1} 的本地化字符串。
        /// </summary>
        internal static string FileError
        {
            get
            {
                return ResourceManager.GetString("FileError", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 传输数据报错，包括连续两次数据不一致，数据传输失败 的本地化字符串。
        /// </summary>
        internal static string OutputError
        {
            get
            {
                return ResourceManager.GetString("OutputError", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 正在读取数据... 的本地化字符串。
        /// </summary>
        internal static string PrepareData
        {
            get
            {
                return ResourceManager.GetString("PrepareData", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 找不到应用程序根目录 的本地化字符串。
        /// </summary>
        internal static string ProgramError
        {
            get
            {
                return ResourceManager.GetString("ProgramError", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 没有设置电子秤类型 的本地化字符串。
        /// </summary>
        internal static string ScaleTypeError
        {
            get
            {
                return ResourceManager.GetString("ScaleTypeError", resourceCulture);
            }
        }
    }
}
