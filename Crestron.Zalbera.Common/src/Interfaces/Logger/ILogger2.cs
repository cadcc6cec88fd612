using System.ComponentModel;


using Newtonsoft.Json;

namespace Crestron.Zalbera.Common.Interfaces.Logger
{
    /// <summary>
    /// Interface for classes that do logging<br/>
    /// See implementation notes in
    /// <see cref="ZalbeRaLogProvider"/>
    /// </summary>
    public interface ILogger2
    {
        /// <summary>
        /// Initialize the logger<br/>
        /// Must be called before any of the following methods are called.
        /// </summary>
        /// <param name="logFileName"></param>
        bool Initialize(string logFileName);

        /// <summary>
        /// Log a trace message.
        /// </summary>
        /// <param name="method">The fully-qualified method name.
        /// Use the csharp++ template "mth" to generate the following: <br/>
        /// <code>
        /// string method = MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod();
        /// </code>
        /// </param>
        /// <param name="msg">The string being logged.</param>
        void
        Trace(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
        );

        /// <summary>
        /// Log a trace message consisting of a string containing composite format items and one or more objects.<br/>
        /// Each format specification is replaced by the string representation of a corresponding argument in the parameter list.
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">A composite format string - e.g. "trace message{0}"</param>
        /// <param name="args">A variable-size argument list. The size of parameter list depends on the mount of items defined in msg</param>
        void
        Trace(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
            , params object[] args
        );

        /// <summary>
        /// Log a debug message.
        /// 
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">The string being logged.</param>
        void
        Debug(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
        );

        /// <summary>
        /// Log a debug message consisting of a string containing composite format items and one or more objects.<br/>
        /// Each format specification is replaced by the string representation of a corresponding argument in the parameter list.
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">A composite format string - e.g. "trace message{0}"</param>
        /// <param name="args">A variable-size argument list. The size of parameter list depends on the mount of items defined in msg</param>
        void
        Debug(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
            , params object[] args
        );


        /// <summary>
        /// Log an info message.
        /// 
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">The string being logged.</param>
        void
        Info(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
        );

        /// <summary>
        /// Log an info message consisting of a string containing composite format items and one or more objects.<br/>
        /// Each format specification is replaced by the string representation of a corresponding argument in the parameter list.
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">A composite format string - e.g. "trace message{0}"</param>
        /// <param name="args">A variable-size argument list. The size of parameter list depends on the mount of items defined in msg</param>
        void
        Info(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
            , params object[] args
        );


        /// <summary>
        /// Log a warning message.
        /// 
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">The string being logged.</param>
        void
        Warn(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
        );

        /// <summary>
        /// Log a warning message consisting of a string containing composite format items and one or more objects.<br/>
        /// Each format specification is replaced by the string representation of a corresponding argument in the parameter list.
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">A composite format string - e.g. "trace message{0}"</param>
        /// <param name="args">A variable-size argument list. The size of parameter list depends on the mount of items defined in msg</param>
        void
        Warn(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
            , params object[] args
        );


        /// <summary>
        /// Log an error message.
        /// 
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">The string being logged.</param>
        void
        Error(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
        );

        /// <summary>
        /// Log an error message consisting of a string containing composite format items and one or more objects.<br/>
        /// Each format specification is replaced by the string representation of a corresponding argument in the parameter list.
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">A composite format string - e.g. "trace message{0}"</param>
        /// <param name="args">A variable-size argument list. The size of parameter list depends on the mount of items defined in msg</param>
        void
        Error(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
            , params object[] args
        );


        /// <summary>
        /// Log a fatal message.
        /// 
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">The string being logged.</param>
        void
        Fatal(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
        );

        /// <summary>
        /// Log a fatal message consisting of a string containing composite format items and one or more objects.<br/>
        /// Each format specification is replaced by the string representation of a corresponding argument in the parameter list.
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">A composite format string - e.g. "trace message{0}"</param>
        /// <param name="args">A variable-size argument list. The size of parameter list depends on the mount of items defined in msg</param>
        void
        Fatal(
            [Localizable(false)] string method
            , string msg
            , params object[] args
        );

        /// <summary>
        /// Log a highlight message.
        /// 
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">The string being logged.</param>
        void
        Highlight(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
        );

        /// <summary>
        /// Log a highlight message consisting of a string containing composite format items and one or more objects.<br/>
        /// Each format specification is replaced by the string representation of a corresponding argument in the parameter list.
        /// </summary>
        /// <param name="method"><inheritdoc cref="Trace(string,string)" path="/param[@name='method']"/></param>
        /// <param name="msg">A composite format string - e.g. "trace message{0}"</param>
        /// <param name="args">A variable-size argument list. The size of parameter list depends on the mount of items defined in msg</param>
        void
        Highlight(
            [Localizable(false)] string method
            , [Localizable(false)] string msg
            , params object[] args
        );


    }
}
