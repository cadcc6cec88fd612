namespace Zalbera.Tests.Toolkit
{
	using System.Collections.Generic;
	using System.Linq;
	using Caliburn.Micro;
	using Caliburn.Micro.Toolkit.ComponentModel;
	using Xunit;

	/// <summary>
	/// The shell conducts its pages and receives events as 010's ShellViewModel does: a
	/// ConductorEx&lt;ScreenEx&gt; subscribed to the aggregator, handling its message types.
	/// </summary>
	public class ConductorExTests
	{
		public interface INavigation
		{
		}

		public class Navigation : INavigation
		{
		}

		public class Toast
		{
		}

		public class Page : ScreenEx
		{
			public readonly List<string> Calls = new List<string>();

			protected override void OnInitialize()
			{
				Calls.Add("initialize");
			}

			protected override void OnActivate()
			{
				Calls.Add("activate");
			}

			protected override void OnDeactivate(bool close)
			{
				Calls.Add(close ? "close" : "deactivate");
			}
		}

		public class Shell : ConductorEx<ScreenEx>, IHandle<INavigation>, IHandle<Toast>
		{
			private Page _toast;

			public readonly List<object> Handled = new List<object>();

			public Page Overlay
			{
				get { return _toast; }
				set { UpdateReference(ref _toast, value); }
			}

			public void Handle(INavigation message)
			{
				Handled.Add(message);
			}

			public void Handle(Toast message)
			{
				Handled.Add(message);
			}
		}

		[Fact]
		public void ActivatingASecondItemDeactivatesTheFirstAndKeepsIt()
		{
			var shell = new Shell();
			var first = new Page();
			var second = new Page();
			shell.Activate();

			shell.ActivateItem(first);
			shell.ActivateItem(second);

			Assert.Same(second, shell.ActiveItem);
			Assert.Equal(new[] { "initialize", "activate", "deactivate" }, first.Calls);
			Assert.Equal(new[] { "initialize", "activate" }, second.Calls);
			Assert.Same(second, shell.GetChildren().Single(child => child.IsActive));
			Assert.Equal(new ScreenEx[] { first, second }, shell.GetChildren());
		}

		[Fact]
		public void SettingAScreenPropertyActivatesTheNewScreenAndClosesTheOld()
		{
			var shell = new Shell();
			var names = new List<string>();
			shell.PropertyChanged += (s, e) => names.Add(e.PropertyName);
			var first = new Page();
			var second = new Page();

			shell.Overlay = first;
			shell.Overlay = second;
			shell.Overlay = second;

			Assert.Equal(new[] { "initialize", "activate", "close" }, first.Calls);
			Assert.True(second.IsActive);
			Assert.Equal(new[] { "Overlay", "Overlay" }, names);
		}

		[Fact]
		public void APublishedMessageReachesOnlyTheHandlerOfItsType()
		{
			IEventAggregator events = new EventAggregator();
			var shell = new Shell();
			var page = new Page();
			events.Subscribe(shell);
			events.Subscribe(shell);
			events.Subscribe(page);
			var navigation = new Navigation();

			events.Publish(navigation);
			events.Publish("not handled");

			Assert.Equal(new object[] { navigation }, shell.Handled);
		}
	}
}
