/*
 * Shows log output in a flow document and can copy it to a file. The constructor subscribes Write
 * to Log.MessageEvent. Write marshals each message to the document's dispatcher and appends a
 * styled paragraph. It then queues a file append when disk logging is on and a path is set.
 * Styling for each message type comes from a static table whose brushes are looked up in
 * application resources on first use and cached there. The view handed over on attachment is kept
 * so autoscroll can find its rich text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Linq;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Tasks;
using Caliburn.Micro.Toolkit.ComponentModel;
using Wpf.Toolkit.Extensions;

namespace Caliburn.Micro.Toolkit.Controls.Console
{
  [Export]
  public class ConsoleViewModel : ScreenEx
  {
    #region Private Classes

    /// <summary>
    /// Style for one message type; Brush starts null and is filled by GetResourceBrush on the first
    /// successful lookup.
    /// </summary>
    private class MessageTypeResource
    {
      public readonly string ResourceName;
      public readonly FontWeight FontWeight;
      public readonly FontStyle FontStyle;
      public Brush Brush { get; set; }

      public MessageTypeResource(string resource, FontWeight weight, FontStyle style)
      {
        ResourceName = resource;
        FontWeight = weight;
        FontStyle = style;
      }
    }

    #endregion
    #region Data Members

    private readonly BackgroundTaskQueue _writeToDisk =
        new BackgroundTaskQueue(string.Format("{0}.WriteToDisk", typeof(ConsoleViewModel).Name));

    private Window _window;
    /// <summary>
    /// Time of the previous message shown; MinValue means none yet, so the first delta shown is
    /// zero.
    /// </summary>
    private DateTime _timestamp = DateTime.MinValue;
    /// <summary>
    /// Gaps longer than this are drawn in the warning brush to make pauses stand out.
    /// </summary>
    private static readonly TimeSpan HighlightTimestampThreshold = TimeSpan.FromSeconds(45.0);
    private static readonly SolidColorBrush DefaultResourceBrush = new SolidColorBrush(Colors.Gray);
    private bool _isLoggingToDisk = false;
    private bool _isAutoscrolling = false;
    private string _logPath;
    private double _fontSize = 10.0;
    private object _view;

    /// <summary>
    /// Every message type given to Write must have an entry here, or the lookups throw
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Log.MessageType, MessageTypeResource> MessageTypeToResourceTable
      = new Dictionary<Log.MessageType, MessageTypeResource>()
      {
        { Log.MessageType.Info,       new MessageTypeResource("TextConsoleColorBrush", FontWeights.Normal, FontStyles.Normal) },
        { Log.MessageType.ApiDebug,   new MessageTypeResource("TextConsoleColorBrush", FontWeights.Normal, FontStyles.Normal) },
        { Log.MessageType.Debug,      new MessageTypeResource("TextConsoleColorBrush", FontWeights.Normal, FontStyles.Normal) },
        { Log.MessageType.Error,      new MessageTypeResource("ErrorConsoleTextColorBrush", FontWeights.Bold, FontStyles.Normal) },
        { Log.MessageType.Header,     new MessageTypeResource("HeaderConsoleTextColorBrush", FontWeights.Normal, FontStyles.Normal) },
        { Log.MessageType.Highlight,  new MessageTypeResource("HighlightConsoleTextColorBrush", FontWeights.Normal, FontStyles.Normal) },
        { Log.MessageType.Warning,    new MessageTypeResource("WarningConsoleTextColorBrush", FontWeights.Normal, FontStyles.Normal) },
      };

    #endregion
    #region Data Properties

    public FlowDocument Document { get; private set; }

    public double FontSize
    {
      get { return _fontSize; }
      set { UpdateProperty(ref _fontSize, value, "FontSize"); }
    }

    public string LogPath
    {
      get { return _logPath; }
      set { UpdateProperty(ref _logPath, value, "LogPath"); }
    }

    public bool IsAutoscrolling
    {
      get { return _isAutoscrolling; }
      set { UpdateProperty(ref _isAutoscrolling, value, "IsAutoscrolling"); }
    }

    public bool IsLoggingToDisk
    {
      get { return _isLoggingToDisk; }
      set { UpdateProperty(ref _isLoggingToDisk, value, "IsLoggingToDisk"); }
    }

    #endregion
    #region Overrides

    protected override void OnInitialize()
    {
      base.OnInitialize();
    }

    protected override void OnViewLoaded(object view)
    {
      base.OnViewLoaded(view);
    }

    /// <summary>
    /// The view is kept for autoscroll, which searches it for a RichTextBox.
    /// </summary>
    protected override void OnViewAttached(object view, object context)
    {
      _view = view;
      base.OnViewAttached(view, context);
    }

    #endregion
    #region User Commands

    public void OnClearContentClicked(RoutedEventArgs args)
    {
      ClearConsole();
    }

    #endregion
    #region Public Methods

    public void ClearConsole()
    {
      // Off the document's thread, the call is re-posted asynchronously and the blocks are cleared
      // later.
      if (!Document.Dispatcher.CheckAccess())
      {
        Document.Dispatcher.BeginInvoke(new Action(ClearConsole));
        return;
      }
      Document.Blocks.Clear();
    }

    public void Write(Log.MessageType type, DateTime timestamp, int threadId, string module, string message)
    {
      // Marshals with BeginInvoke so the logging thread does not wait. The arguments are captured
      // now, and the document is written on its own thread, console first and then disk.
      if (!Document.Dispatcher.CheckAccess())
      {
        Document.Dispatcher.BeginInvoke(new Action<Log.MessageType, DateTime, int, string, string>(Write), type, timestamp, threadId, module, message);
        return;
      }
      WriteToConsole(type, timestamp, module, message);
      WriteToDisk(type, timestamp, module, message);
    }

    #endregion
    #region Private Methods

    private void WriteToDisk(Log.MessageType type, DateTime timestamp, string module, string message)
    {
      // LogPath is read when the write is queued, so changing it affects only later messages.
      if (IsLoggingToDisk)
      {
        var path = LogPath;
        if (!string.IsNullOrWhiteSpace(path))
          _writeToDisk.Queue(new Action<string, Log.MessageType, DateTime, string, string>((pa, typ, tim, mod, msg) =>
          {
            // Each queued action opens the file in append mode as UTF-8, writes one line and
            // closes it again.
            using (var writer = new StreamWriter(pa, append: true, encoding: Encoding.UTF8))
              writer.WriteLine("[{0}]  <{1}>  <{2}>  {3}", timestamp.ToTimestamp(), typ, mod, msg);
          }), path, type, timestamp, module, message);
      }
    }

    private void WriteToConsole(Log.MessageType type, DateTime timestamp, string module, string message)
    {
      const double ParagraphMarginBetween = 2.0;
      FontStyle fontStyleTimestamp = FontStyles.Normal;

      var paragraph = new Paragraph()
      {
        Margin = new Thickness(0, ParagraphMarginBetween, 0, ParagraphMarginBetween)
      };

      Brush brushTimestamp = DefaultResourceBrush;
      // Delta from the previous message; for example, a message at 10:01:00 after one at 10:00:00
      // gives 00:01:00.000, which is above the 45 s threshold.
      TimeSpan adjustedTimestamp = _timestamp > DateTime.MinValue ? timestamp - _timestamp : TimeSpan.FromMilliseconds(0.0);
      // Above the threshold the header is split into five runs, so only the time and the delta
      // take the warning brush while the brackets stay gray.
      if (adjustedTimestamp > HighlightTimestampThreshold)
      {
        brushTimestamp = GetResourceBrush(Log.MessageType.Warning);
        Run run;

        run = new Run("[")
        {
          Foreground = DefaultResourceBrush,
          FontWeight = FontWeights.Bold,
          FontStyle = fontStyleTimestamp
        };
        paragraph.Inlines.Add(run);

        run = new Run(timestamp.ToTimestamp())
        {
          Foreground = brushTimestamp,
          FontWeight = FontWeights.Bold,
          FontStyle = fontStyleTimestamp
        };
        paragraph.Inlines.Add(run);

        run = new Run(" | ")
        {
          Foreground = DefaultResourceBrush,
          FontWeight = FontWeights.Bold,
          FontStyle = fontStyleTimestamp
        };
        paragraph.Inlines.Add(run);

        // hh shows only the hours part, so whole days in the gap are not shown.
        run = new Run(adjustedTimestamp.ToString("hh\\:mm\\:ss\\.fff"))
        {
          Foreground = brushTimestamp,
          FontWeight = FontWeights.Bold,
          FontStyle = fontStyleTimestamp
        };
        paragraph.Inlines.Add(run);

        run = new Run("]")
        {
          Foreground = DefaultResourceBrush,
          FontWeight = FontWeights.Bold,
          FontStyle = fontStyleTimestamp
        };
        paragraph.Inlines.Add(run);
      }
      else
      {
        // Within the threshold the whole header is one gray run.
        var run = new Run(string.Format("[{0} | {1}]", timestamp.ToTimestamp(), adjustedTimestamp.ToString("hh\\:mm\\:ss\\.fff")))
        {
          Foreground = brushTimestamp,
          FontWeight = FontWeights.Bold,
          FontStyle = fontStyleTimestamp
        };
        paragraph.Inlines.Add(run);
      }

      // Updated after the header is built, so the next message measures its gap from this one.
      _timestamp = timestamp;

      // An empty or blank message leaves only the timestamp header in the paragraph.
      if (!string.IsNullOrWhiteSpace(message))
      {
        var run = new Run(string.Format("  {0}", message))
        {
          Foreground = GetResourceBrush(type),
          FontWeight = GetResourceFontWeight(type),
          FontStyle = GetResourceFontStyle(type)
        };
        paragraph.Inlines.Add(run);
      }

      Document.Blocks.Add(paragraph);

      // Scrolls the first RichTextBox found breadth-first under the attached view; if none is
      // found, nothing scrolls.
      if (IsAutoscrolling)
      {
        var visual = _view as Visual;
        var text = visual
            .EnumerateChildVisualsBreadthFirst<RichTextBox>()
            .FirstOrDefault();
        if (text != null)
          text.ScrollToEnd();
      }
    }

    private static Brush GetResourceBrush(Log.MessageType type)
    {
      var resource = MessageTypeToResourceTable[type];
      // The resolved brush is cached in the shared static table. A missing resource or an absent
      // Application.Current is caught and gray is returned, which leaves the cache empty so the
      // lookup is retried next time.
      try
      {
        if (resource.Brush == null)
          resource.Brush = (Brush)Application.Current.FindResource(resource.ResourceName);
      }
      catch
      {
        return DefaultResourceBrush;
      }
      return resource.Brush;
    }

    private static FontWeight GetResourceFontWeight(Log.MessageType type)
    {
      var resource = MessageTypeToResourceTable[type];
      return resource.FontWeight;
    }

    private static FontStyle GetResourceFontStyle(Log.MessageType type)
    {
      var resource = MessageTypeToResourceTable[type];
      return resource.FontStyle;
    }

    #endregion
    #region Construction

    public ConsoleViewModel()
    {
      // Set through the field so that construction raises no property change.
      _isAutoscrolling = true;
      Log.MessageEvent += Write;
      // Created on the constructing thread, whose dispatcher Write and ClearConsole marshal to.
      Document = new FlowDocument();
    }

    #endregion
  }
}
