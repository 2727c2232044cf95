using System.Data;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Windows.Forms;
using AngleSharp;
using AngleSharp.Html.Parser;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obsalin.My;
using Obsalin.My.Resources;
using Serenity;
using SunnyUI;
using Z.ExtensionMethods;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.DevToolsProtocolExtension;
using Microsoft.Web.WebView2.Core;
using WebView2.DevTools.Dom;
using Mapster;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using Microsoft.Win32;
using DbType = System.Data.DbType;
using System.Runtime.CompilerServices;

namespace Obsalin
{
	/// <summary>
	/// Form Auto Scout 24 YP
	/// </summary>
	public partial class FrmAutoscout24Lu : FrmWithCallBack
	{
	}
}
