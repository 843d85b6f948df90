using System;
using System.Collections.Generic;
using PRIRONOR.Framework.LogManager;
using System.Xml;
using System.IO;
using System.Resources;
using System.Reflection;
using MTStdDataExchange.Entity;

namespace GarsaVik
{
    /// <summary>
    /// Reads the ScaleType.xml resource embedded in this assembly. It maps scale type codes to
    /// types and resolves command numbers by scale type, protocol name and operation.
    /// </summary>
    class ScaleAgentSettings
    {
        /// <summary>
        ///  秤类型列表，定义顺序是检测复合秤类型的的顺序
        /// </summary>
        Dictionary<ScaleTypeEnum, String> _scaleTypeList;

        /// <summary>
        /// 输入参数
        /// </summary>
        private string _input;

        /// <summary>
        /// 输出参数
        /// </summary>
        private string _output;

        /// <summary>
        /// 秤指令配置文件
        /// </summary>
        private XmlDocument _scaleSettings;

        public ScaleAgentSettings()
        {
            _scaleTypeList = new Dictionary<ScaleTypeEnum, string>();
            _scaleSettings = new XmlDocument();
            LoadSettings();
        }

        public Dictionary<ScaleTypeEnum, String> ScaleTypeList
        {
            get { return _scaleTypeList; }
            set { _scaleTypeList = value; }
        }

        /// <summary> 输入参数
        /// 输入参数
        /// </summary>
        public string Input
        {
            get { return _input; }
            set { _input = value; }
        }


        /// <summary> 输出参数
        /// 输出参数
        /// </summary>
        public string Output
        {
            get { return _output; }
            set { _output = value; }
        }

        /// <summary>
        /// 配置文件参数目录
        /// </summary>
        public string InputDirectory
        {
            // The result always ends with a backslash: "...\Data\Input\ScaleList.xml" gives
            // "...\Data\Input\".
            get { return Path.GetDirectoryName(_input) + @"\"; }
        }

        /// <summary>
        /// 配置文件输出目录
        /// </summary>
        public string OutputDirectory
        {
            get { return Path.GetDirectoryName(_output) + @"\"; }
        }

        /// <summary>
        /// 加载程序设置
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                MTLogger.WriteLog("LoadSettings", LogLevel.Debug);

                // The resource name is built from this class's namespace, so renaming the
                // namespace breaks the lookup. Any exception here is only logged, which leaves the
                // type list empty and Input/Output null.
                _scaleSettings.Load(this.GetType().Assembly.GetManifestResourceStream(this.GetType().Namespace + ".ScaleType.xml"));

                // load scale type
                XmlNode scaleTypeNode = _scaleSettings.SelectSingleNode("Config/ScaleType");
                foreach (XmlNode item in scaleTypeNode.ChildNodes)
                {
                    // Enum.Parse throws on an unknown Code. That jumps to the catch, so later
                    // entries and the path setup are skipped. For duplicate codes the first Type
                    // is kept.
                    if (!_scaleTypeList.ContainsKey((ScaleTypeEnum)Enum.Parse(typeof(ScaleTypeEnum), item.Attributes["Code"].Value)))
                    {
                        _scaleTypeList.Add((ScaleTypeEnum)Enum.Parse(typeof(ScaleTypeEnum), item.Attributes["Code"].Value), item.Attributes["Type"].Value); 
                    }
                }

                // Both paths are relative to the folder of the executing assembly.
                _input = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Data\Input\ScaleList.xml";
                _output = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Data\Output\ScaleList.xml";
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, LogLevel.Error);
            }
        }
        /// <summary>
        /// 获取设备模型
        /// </summary>
        /// <param name="command">MTStdCommand</param>
        /// <param name="scaletype">附加类型</param>
        public UInt16 GetCommand(String command, string codname, String operation, string scaletype)
        {

            // Lookup order: first a child matching scaletype and codname, then scaletype with
            // protocol STD, then the command's Default attribute. The result is 0 when the command
            // node is missing or any step throws, for example on a missing Default or a number
            // outside the UInt16 range.
            try
            {
                XmlNode cmdNode = _scaleSettings.SelectSingleNode("Config/Command/" + command);
                if (cmdNode == null)
                {
                    return 0;
                }

                foreach (XmlNode item in cmdNode.ChildNodes)
                {
                    XmlAttribute codeAttribute = item.Attributes["Code"];
                    if (codeAttribute != null)
                    {
                        XmlAttribute codNameAttribute = item.Attributes["CODName"];
                        string cod = "";
                        if (codNameAttribute != null)
                        {
                            cod = codNameAttribute.Value;   // 秤通讯协议
                        }
                        // A missing or empty CODName counts as STD.
                        if (cod == "")
                        {
                            cod = "STD";
                        }
                        // An empty codname is treated as STD, so in that case this first pass
                        // already matches STD entries.
                        if (codname == "")
                        {
                            codname = "STD";
                        }

                        // 商家通讯协议 + 秤类型
                        if (codeAttribute.Value == scaletype && cod==codname)
                        {
                            // 操作
                            XmlAttribute operationAttribute = item.Attributes[operation];
                            // A matching child without this operation attribute does not end the
                            // search; the loop goes on to the next child.
                            if (operationAttribute != null)
                            {
                                return Convert.ToUInt16(operationAttribute.Value);
                            }
                        }
                    }
                }

                // Fallback pass: matches the scale type under the STD protocol, whatever codname
                // was requested.
                foreach (XmlNode item in cmdNode.ChildNodes)
                {
                    XmlAttribute codeAttribute = item.Attributes["Code"];
                    if (codeAttribute != null)
                    {
                        XmlAttribute codNameAttribute = item.Attributes["CODName"];
                        string cod = "";
                        if (codNameAttribute != null)
                        {
                            cod = codNameAttribute.Value;
                        }
                        if (cod == "")
                        {
                            cod = "STD";
                        }

                        // 秤类型 + 通讯方式 = STD
                        if (codeAttribute.Value == scaletype && cod=="STD")
                        {
                            // 操作
                            XmlAttribute operationAttribute = item.Attributes[operation];
                            if (operationAttribute != null)
                            {
                                return Convert.ToUInt16(operationAttribute.Value);
                            }
                        }
                    }
                }
                return Convert.ToUInt16(cmdNode.Attributes["Default"].Value);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
