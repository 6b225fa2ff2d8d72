using System;
using System.Text;

namespace A
{
    public enum CompileMode
    {
        /// <summary>
        /// 整个文件的编译类型（不允许显式编译，只能通过With语法编译）
        /// </summary>
        WholeFile,

        /// <summary>
        /// 遵循代码块的编译命令（也就是从def模式开始，遇到end def恢复原来的状态）
        /// </summary>
        Block,

        /// <summary>
        /// 不编译，直接打印raw部分
        /// </summary>
        Raw,

        /// <summary>
        /// 为SB效率制定
        /// </summary>
        FastStringBuilder,

        /// <summary>
        /// 为了支持SB类型
        /// </summary>
        StringBuilder,
    }

    /// <summary>
    /// scope作用域
    /// </summary>
    public enum Scope
    {
        /// <summary>
        /// 等同于const则会静态替换
        /// </summary>
        Const = 1,

        /// <summary>
        /// 这个作用域是原来的C#代码，什么都不变
        /// </summary>
        Original = 2,

        /// <summary>
        /// 等同于static const，*.cpp中的通常变量
        /// </summary>
        StaticConst = 3,
    }
    /// <summary>
    /// kind类型
    /// </summary>
    public enum KindType
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
        Kind4 = 4,
        Kind5 = 5,
        Kind6 = 6,
        Kind7 = 7,
        Kind8 = 8,
        Kind9 = 9,
        Kind10 = 10,
        Kind11 = 11,
        Kind12 = 12,
        Kind13 = 13,
        Kind14 = 14,
        Kind15 = 15,
        Kind16 = 16,

        Kind17 = 17,
        Kind18 = 18,
        Kind19 = 19,
        Kind20 = 20,
    }

    /// <summary>
    /// 文件类型
    /// </summary>
    public enum SourceFileType
    {
        /// <summary>
        /// 头文件
        /// </summary>
        Header = 0,
        /// <summary>
        /// cpp文件
        /// </summary>
        Cpp = 1,
        /// <summary>
        /// cs文件
        /// </summary>
        CSharp = 2,

        /// <summary>
        /// def文件
        /// </summary>
        Def = 3,
    }

    /// <summary>
    /// scope作用域
    /// </summary>
    public enum ScopeType
    {
        /// <summary>
        /// 等同于const则会静态替换
        /// </summary>
        Const = 1,

        /// <summary>
        /// 这个作用域是原来的C#代码，什么都不变
        /// </summary>
        Original = 2,

        /// <summary>
        /// 等同于static const，*.cpp中的通常变量
        /// </summary>
        StaticConst = 3,
    }


    /// <summary>
    /// 文件读取模式
    /// </summary>
    public enum FileReadMode
    {
        /// <summary>
        /// 原模式（文件中有什么就读什么）
        /// </summary>
        Raw = 0,

        /// <summary>
        /// 分行读取，去掉换行符0x0d 0x0a
        /// </summary>
        Lines = 6,

        /// <summary>
        /// 去掉所有的隔断符
        /// </summary>
        NoSeparator = 9,
        /// <summary>
        /// 读取整个文件，所见及所得
        /// </summary>
        Whole = UInt16.MaxValue,
    }

    /// <summary>
    /// 文件和资源描述符
    /// </summary>
    [Flags]
    public enum ResourceFlags
    {
        /// <summary>
        /// 无扩展名且未知
        /// </summary>
        None = 0x0,

        /// <summary>
        /// 源程序文件类型
        /// </summary>
        Source = 0x1,

        /// <summary>
        /// 主窗体设计器类型
        /// </summary>
        Designer = 0x2,

        /// <summary>
        /// 窗体类型，图形或者文本
        /// </summary>
        Form = 0x4,

        /// <summary>
        /// 释义文件类型
        /// </summary>
        Definition = 0x8,

        /// <summary>
        /// 文档
        /// </summary>
        Document = 0x10,

        /// <summary>
        /// 语种文件类型
        /// </summary>
        Language = 0x20,

        /// <summary>
        /// 语种文件类型
        /// </summary>
        Locale = 0x20,

        /// <summary>
        /// 资源描述符类型
        /// </summary>
        Resource = 0x1F,
    }

    /// <summary>
    /// C# structs use sequential layout by default, so reordering or resizing fields changes the
    /// memory layout.
    /// </summary>
    public struct NativeDescriptor
    {
        public short Version;
        public short Flags;
        public int Size;
        public IntPtr Handle;
        public IntPtr Data;
        public IntPtr Context;
        public int Offset;
        public int Length;
        public int Count;
        public short Reserved1;
        public short Reserved2;
    }
}
