using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Resources;
using App.Embedded;


[assembly: AssemblyTitle("DeviceInfo")]
[assembly: AssemblyDescription("ZalrelinTool Device Management Tool Assembly")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Sample Studio")]
[assembly: AssemblyProduct("DeviceInfo")]
[assembly: AssemblyCopyright("Copyright © Sample Studio 2009-2015")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("3.0.0.0")]
[assembly: AssemblyInfoAttribute("Email:support@devicetools.example,QQ:10000000, Weibo:@DeviceToolsTeam")]

// 将 ComVisible 设置为 false 使此程序集中的类型
// 对 COM 组件不可见。如果需要从 COM 访问此程序集中的类型，
// 请将此类型的 ComVisible 属性设置为 true。
[assembly: ComVisible(false)]

[assembly: NeutralResourcesLanguage("zh-CN", UltimateResourceFallbackLocation.MainAssembly)]

[assembly: CLSCompliantAttribute(true)]

[assembly: ReliabilityContract(Consistency.MayCorruptInstance, Cer.Success)]

// The tests reach the parts' internal readers and devices.
[assembly: InternalsVisibleTo("MobileTrans.Tests")]
