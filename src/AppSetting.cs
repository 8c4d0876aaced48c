/*
 * Keeps the application's global settings in one static blogReader instance and stores them, along
 * with the subscription and favorites trees, as files in the working directory. The static
 * constructor runs once, before any member is used. It restores setting.xml from its .bak copy
 * when only the backup exists, loads the file, and lets ParseSetting overwrite the defaults field
 * by field; a missing or unreadable file leaves every default in place. The static properties read
 * and write that instance directly, and SaveSetting writes it back with XmlSerializer. IsSaveAsXml
 * chooses the format used to save subscriptions and favorites.
 */
namespace BlogReader
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.XPath;
	using System.Xml.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;
	/// <summary>
	/// 保存和加载设置
	/// </summary>
	public class AppSetting
	{
		/// <summary>
		/// The single shared settings object that every static property reads and writes.
		/// </summary>
		private static blogReader _BlogReader;
		/// <summary>
		/// Private so the class is used only through its static members.
		/// </summary>
		private AppSetting() { }

		#region 配置文件方法部分

		static AppSetting()
		{
			// Defaults are created first, so the early return below still leaves every property
			// usable and never null.
			_BlogReader = new blogReader();
			//判断文件的存在
			if (!File.Exists("setting.xml")&&File.Exists("setting.xml.bak")) File.Copy("setting.xml.bak","setting.xml");
			XmlDocument doc = new XmlDocument();
			//加载配置文件
			try
			{ doc.Load("setting.xml"); }
			catch (Exception)
			{
				// Any load failure, such as a missing file or malformed XML, silently keeps the
				// defaults.
				return;
			}
			// Runs only when the document loaded.
			ParseSetting(doc);
		}

		/// <summary>
		/// Reads each known element under /blogReader with its own XPath query. A missing element
		/// leaves that field at its default. A value that fails to parse is caught and skipped in
		/// the same way, so one bad entry does not block the others. Values are trimmed first, so "
		/// 8 " gives MaxThread 8.
		/// </summary>
		private static void ParseSetting(XmlDocument doc)
		{
			XPathNavigator navigator = doc.CreateNavigator();
			XPathNodeIterator iterator;
			//解析XML
			iterator = navigator.Select("/blogReader/MaxThread");
			if (iterator.MoveNext())
			{
				try
				{
					// MoveNext places the iterator on the first match, so only the first element
					// of a repeated name is used.
					_BlogReader.MaxThread = Int32.Parse(iterator.Current.Value.Trim());
				}
				catch (FormatException) { }
			}
			iterator = navigator.Select("/blogReader/ThreadTimeOut");
			if (iterator.MoveNext())
			{
				try
				{
					_BlogReader.ThreadTimeOut = Int32.Parse(iterator.Current.Value.Trim());
				}
				catch (FormatException) { }
			}
			iterator = navigator.Select("/blogReader/MaxNotifier");
			if (iterator.MoveNext())
			{
				try
				{
					_BlogReader.MaxNotifier = Int32.Parse(iterator.Current.Value.Trim());
				}
				catch (FormatException) { }
			}
			iterator = navigator.Select("/blogReader/IsSaveAsXml");
			if (iterator.MoveNext())
			{
				try
				{
					// Boolean.Parse accepts "True" or "False" in any letter case; any other text
					// throws FormatException and the default stays.
					_BlogReader.IsSaveAsXml = Boolean.Parse(iterator.Current.Value.Trim());
				}
				catch (FormatException) { }
			}
			iterator = navigator.Select("/blogReader/NetSearch");
			if (iterator.MoveNext())
			{
				try
				{
					// Enum.Parse takes a member name or a numeric value; an unknown name throws
					// ArgumentException, which keeps the default.
					_BlogReader.NetSearch = (NetSearch)System.Enum.Parse(typeof(NetSearch), iterator.Current.Value.Trim());
				}
				catch (ArgumentException) { }
			}
			iterator = navigator.Select("/blogReader/Proxy");
			if (iterator.MoveNext())
			{
				// Children are looked up relative to the Proxy node and each one is optional, so a
				// partial entry sets only the parts it contains.
				XPathNodeIterator iteratorTemp = iterator.Current.Select("Address");
				if (iteratorTemp.MoveNext()) _BlogReader.Proxy.Address = iteratorTemp.Current.Value.Trim();
				iteratorTemp = iterator.Current.Select("Port");
				if (iteratorTemp.MoveNext())
					try { _BlogReader.Proxy.Port = Int32.Parse(iteratorTemp.Current.Value.Trim()); }
					catch (FormatException) { }
				iteratorTemp = iterator.Current.Select("UserName");
				if (iteratorTemp.MoveNext()) _BlogReader.Proxy.UserName = iteratorTemp.Current.Value.Trim();
				iteratorTemp = iterator.Current.Select("Password");
				if (iteratorTemp.MoveNext()) _BlogReader.Proxy.Password = iteratorTemp.Current.Value.Trim();
			}
			iterator = navigator.Select("/blogReader/leftSandDockWidth");
			if (iterator.MoveNext())
			{
				try
				{
					_BlogReader.leftSandDockWidth = Int32.Parse(iterator.Current.Value.Trim());
				}
				catch (FormatException) { }
			}
			iterator = navigator.Select("/blogReader/panelListViewHeight");
			if (iterator.MoveNext())
			{
				try
				{
					_BlogReader.panelListViewHeight = Int32.Parse(iterator.Current.Value.Trim());
				}
				catch (FormatException) { }
			}
			iterator = navigator.Select("/blogReader/propertyGridHeight");
			if (iterator.MoveNext())
			{
				try
				{
					_BlogReader.propertyGridHeight = Int32.Parse(iterator.Current.Value.Trim());
				}
				catch (FormatException) { }
			}
		}

		/// <summary>
		/// 保存设置
		/// </summary>
		public static void SaveSetting()
		{
			// Writes the whole instance over setting.xml, including values that still hold their
			// defaults. The root and field names are the ones ParseSetting reads back. No .bak
			// copy is made here.
			XmlSerializer serializer = new XmlSerializer(typeof(blogReader));
			using (TextWriter writer = new StreamWriter("setting.xml"))
				serializer.Serialize(writer,_BlogReader);
		}

		#endregion 配置文件方法部分

		//设置参数
		#region 设置参数部分   
		///<value>最大线程数</value>
		///<remarks>最大线程数</remarks>
		///<since>2004-07-04</since> 
		public static int MaxThread
		{
			get { return _BlogReader.MaxThread; }
			set { _BlogReader.MaxThread = value; }
		}
		///<value>线程超时</value>
		///<remarks>线程超时</remarks>
		///<since>2004-07-04</since> 
		public static int ThreadTimeOut
		{
			get { return _BlogReader.ThreadTimeOut; }
			set { _BlogReader.ThreadTimeOut = value; }
		}
		///<value>消息框数</value>
		///<remarks>消息框数</remarks>
		///<since>2004-07-04</since> 
		public static int MaxNotifier
		{
			get { return _BlogReader.MaxNotifier; }
			set { _BlogReader.MaxNotifier = value; }
		}
		///<value>是否以XML方式保存订阅列表</value>
		///<remarks>是否以XML方式保存订阅列表</remarks>
		///<since>2004-07-04</since> 
		public static bool IsSaveAsXml
		{
			get { return _BlogReader.IsSaveAsXml; }
			set { _BlogReader.IsSaveAsXml = value; }
		}

		public static NetSearch NetSearch
		{
			get { return _BlogReader.NetSearch; }
			set { _BlogReader.NetSearch = value; }
		}
		///<value>Proxy</value>
		///<remarks>Proxy</remarks>
		///<since>2004-07-04</since> 
		public static Proxy Proxy
		{
			get { return _BlogReader.Proxy; }
		}
		#endregion 设置参数部分   

		#region SandDock设置参数
		/// <summary>SandDock
		/// 左树宽度
		/// </summary>
		public static int leftSandDockWidth
		{
			get { return _BlogReader.leftSandDockWidth; }
			set { _BlogReader.leftSandDockWidth = value; }
		}
		/// <summary>
		/// Blog列表显示框的高度
		/// </summary>
		public static int panelListViewHeight
		{
			get { return _BlogReader.panelListViewHeight; }
			set { _BlogReader.panelListViewHeight = value; }
		}
		public static int propertyGridHeight
		{
			get { return _BlogReader.propertyGridHeight; }
			set { _BlogReader.propertyGridHeight = value; }
		}
		#endregion SandDock设置参数

		#region 订阅列表

		/// <summary>
		/// 保存订阅列表
		/// </summary>
		public static void SaveSubscriptions(FeedCategory feedCategory)
		{
			// When IsSaveAsXml is false, which is the default, subscriptions go to
			// subscriptions.dat.
			if (!IsSaveAsXml)
				SaveSubscriptionsAsBinary(feedCategory);
			else
				SaveSubscriptionsAsXml(feedCategory);
		}

		/// <summary>
		/// 以XML方式保存订阅列表
		/// </summary>
		private static void SaveSubscriptionsAsXml(FeedCategory feedCategory)
		{
			// Writes subscriptions.xml and then replaces the backup with a copy of the new file;
			// the old backup is deleted first because File.Copy without overwrite throws when the
			// target exists.
			XmlSerializer serializer = new XmlSerializer(typeof(FeedCategory));
			TextWriter writer = new StreamWriter("subscriptions.xml");
			serializer.Serialize(writer,feedCategory);
			writer.Close();
			if (File.Exists("subscriptions.xml.bak")) File.Delete("subscriptions.xml.bak");
			File.Copy("subscriptions.xml","subscriptions.xml.bak");
		}

		/// <summary>
		/// 以Binary方式保存订阅列表
		/// </summary>
		private static void SaveSubscriptionsAsBinary(FeedCategory feedCategory)
		{
			Stream stream = null;
			BinaryFormatter binFormat = new BinaryFormatter();
			try
			{
				// FileMode.Create truncates an existing file. If writing fails, the method returns
				// before the backup step, so subscriptions.dat.bak keeps the last copy that was
				// written in full.
				stream = File.Open("subscriptions.dat", FileMode.Create);
				binFormat.Serialize(stream, feedCategory);
			}
			catch(Exception)
			{
				return;
			}
			finally
			{
				if(stream != null) stream.Close();
			}
			// The old backup is deleted before copying, because File.Copy without overwrite throws
			// when the target exists.
			if (File.Exists("subscriptions.dat.bak")) File.Delete("subscriptions.dat.bak");
			File.Copy("subscriptions.dat","subscriptions.dat.bak");
		}

		/// <summary>
		/// 加载订阅列表
		/// </summary>
		public static FeedCategory LoadSubscriptions()
		{
			if (AppSetting.IsSaveAsXml)
				return LoadSubscriptionsFromBinary();
			else
				return LoadSubscriptionsFromBinary();
		}

		/// <summary>
		/// 加载订阅列表
		/// </summary>
		private static FeedCategory LoadSubscriptionsFromXml()
		{
			return new FeedCategory("订阅的全部Blogs");
		}

		/// <summary>
		/// 加载订阅列表
		/// </summary>
		private static FeedCategory LoadSubscriptionsFromBinary()
		{
			FeedCategory feedCategory = null;
			Stream stream = null;
			BinaryFormatter binFormat = new BinaryFormatter();
			// If the main file is gone but a backup exists, the backup is restored before reading.
			if (!File.Exists("subscriptions.dat")&&File.Exists("subscriptions.dat.bak")) File.Copy("subscriptions.dat.bak","subscriptions.dat");
			try
			{
				stream = File.Open("subscriptions.dat", FileMode.Open);
				//反序列化类
				feedCategory = (FeedCategory)binFormat.Deserialize(stream);
			}
			catch(Exception)
			{
				// Any open or deserialize failure yields a new, empty root category instead of an
				// error, so callers always receive a tree.
				feedCategory = new FeedCategory("订阅的全部Blogs");
			}
			finally
			{
				if(stream != null) stream.Close();
			}
			return feedCategory;
		}

		#endregion 订阅列表

		#region 收藏夹

		/// <summary>
		/// 保存收藏夹
		/// </summary>
		public static void SaveFavorite(FavoriteCategory favoriteCategory)
		{
			// The same format switch as for subscriptions.
			if (!AppSetting.IsSaveAsXml)
				SaveFavoriteAsBinary(favoriteCategory);
			else
				SaveFavoriteAsXml(favoriteCategory);
		}

		/// <summary>
		/// 以Binary方式保存收藏夹
		/// </summary>
		private static void SaveFavoriteAsBinary(FavoriteCategory favoriteCategory)
		{
			Stream stream = null;
			BinaryFormatter binFormat = new BinaryFormatter();
			try
			{
				// Errors are swallowed here, and no backup copy of Favorite.dat is kept.
				stream = File.Open("Favorite.dat", FileMode.Create);
				binFormat.Serialize(stream, favoriteCategory);
			}
			catch(Exception)
			{
			}
			finally
			{
				if(stream != null) stream.Close();
			}
		}

		/// <summary>
		/// 以Xml方式保存收藏夹
		/// </summary>
		private static void SaveFavoriteAsXml(FavoriteCategory favoriteCategory)
		{
		}

		/// <summary>
		/// 加载收藏夹
		/// </summary>
		public static FavoriteCategory LoadFavorite()
		{
			if (AppSetting.IsSaveAsXml)
				return LoadFavoriteFromBinary();
			else
				return LoadFavoriteFromBinary();
		}

		/// <summary>
		/// 以Xml方式加载收藏夹
		/// </summary>
		private static FavoriteCategory LoadFavoriteFromXml()
		{
			return new FavoriteCategory("收藏的全部Blogs");
		}

		/// <summary>
		/// 以Binary方式加载收藏夹
		/// </summary>
		private static FavoriteCategory LoadFavoriteFromBinary()
		{
			FavoriteCategory favoriteCategory = null;
			Stream stream = null;
			BinaryFormatter binFormat = new BinaryFormatter();
			try
			{
				stream = File.Open("Favorite.dat", FileMode.Open);
				//反序列化类
				favoriteCategory = (FavoriteCategory)binFormat.Deserialize(stream);
			}
			catch(Exception)
			{
				// A missing or unreadable file gives a new, empty root category.
				favoriteCategory = new FavoriteCategory("收藏的全部Blogs");
			}
			finally
			{
				if(stream != null) stream.Close();
			}
			return favoriteCategory;
		}
		#endregion 收藏夹

	}
}
