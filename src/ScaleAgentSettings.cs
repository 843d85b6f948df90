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

                _scaleSettings.Load(this.GetType().Assembly.GetManifestResourceStream(this.GetType().Namespace + ".ScaleType.xml"));

                //rh_EN: load scale type
                XmlNode rh_EN = _scaleSettings.SelectSingleNode("Config/ScaleType");
                foreach (XmlNode item in rh_EN.ChildNodes)
                {
                    if (!_scaleTypeList.ContainsKey((ScaleTypeEnum)Enum.Parse(typeof(ScaleTypeEnum), item.Attributes["Code"].Value)))
                    {
                        _scaleTypeList.Add((ScaleTypeEnum)Enum.Parse(typeof(ScaleTypeEnum), item.Attributes["Code"].Value), item.Attributes["Type"].Value); 
                    }
                }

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

            try
            {
                XmlNode cmdNode = _scaleSettings.SelectSingleNode("Config/Command/" + command);
                if (cmdNode == null)
                {
                    return 0;
                }

                //rh1: st2
                foreach (XmlNode item in cmdNode.ChildNodes)
                {
                    XmlAttribute xa = item.Attributes["Code"];
                    if (xa != null)
                    {
                        XmlAttribute xaa = item.Attributes["CODName"];
                        string cod = "";
                        if (xaa != null)
                        {
                            cod = xaa.Value;   // 秤通讯协议
                        }
                        if (cod == "")
                        {
                            cod = "STD";
                        }
                        if (codname == "")
                        {
                            codname = "STD";
                        }

                        //st3: 商家通讯协议 + 秤类型
                        if (xa.Value == scaletype && cod==codname)
                        {
                            //st3.2: 操作 ！！！
                            XmlAttribute xaa2 = item.Attributes[operation];
                            if (xaa2 != null)
                            {
                                return Convert.ToUInt16(xaa2.Value);
                            }
                        }
                    }
                }

                //st2.repeat
                foreach (XmlNode item in cmdNode.ChildNodes)
                {
                    XmlAttribute xa = item.Attributes["Code"];
                    if (xa != null)
                    {
                        XmlAttribute xaa = item.Attributes["CODName"];
                        string cod = "";
                        if (xaa != null)
                        {
                            cod = xaa.Value;
                        }
                        if (cod == "")
                        {
                            cod = "STD";
                        }

                        //st3: 秤类型 + 通讯方式 = STD
                        if (xa.Value == scaletype && cod=="STD")
                        {
                            //st3.2: 操作
                            XmlAttribute xaa2 = item.Attributes[operation];
                            if (xaa2 != null)
                            {
                                return Convert.ToUInt16(xaa2.Value);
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
