/*
 * Plain data classes that XmlSerializer writes into setting.xml. blogReader holds the values used
 * when no setting file exists, or when an element is missing or fails to parse. Proxy is nested
 * inside it. Their public fields are exactly what gets saved and read back.
 */
namespace BlogReader
{
	using System.Xml.Serialization;
	/// <summary>
	/// 全局变量设置
	/// </summary>
	public class blogReader
	{
		/// <summary>
		/// 最大线程数
		/// </summary>
		public int MaxThread =8;
		/// <summary>
		/// 线程超时
		/// </summary>
		public int ThreadTimeOut =120*1000;
		/// <summary>
		/// 消息框数
		/// </summary>
		public int MaxNotifier=5;
		/// <summary>
		/// 以XML方式保存订阅列表
		/// </summary>
		public bool IsSaveAsXml = false;

		/// <summary>
		/// Proxy
		/// </summary>
		public Proxy Proxy = new Proxy();
		/// <summary>
		/// Used when the setting file has no valid NetSearch name.
		/// </summary>
		public NetSearch NetSearch = NetSearch.FeedSter;
		/// <summary>
		/// SandDock
		/// </summary>
		public int leftSandDockWidth = 250;
		public int panelListViewHeight = 200;
		public int propertyGridHeight = 250;
	}

	/// <summary>
	/// Proxy类
	/// </summary>
	public class Proxy
	{
		/// <summary>
		/// A null address means AsyncRequestWeb sets no proxy.
		/// </summary>
		public string Address; //代理服务器地址
		public int Port;   //代理服务器端口
		public string UserName;//登录Proxy服务器所需用户名
		public string Password;  //登录Proxy服务器所需密码
	}
}
