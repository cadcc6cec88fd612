namespace Zalbera.Tests.Toolkit
{
	using System.Collections.Generic;
	using Caliburn.Micro.Toolkit.ComponentModel;
	using Xunit;

	/// <summary>
	/// ScreenEx's two-argument UpdateProperty, as 010's screens call it from property setters.
	/// </summary>
	public class ScreenExTests
	{
		public class Item : ScreenEx
		{
			private string _label;
			private bool _isSelected;

			public string Label
			{
				get { return _label; }
				set { UpdateProperty(ref _label, value); }
			}

			public bool IsSelected
			{
				get { return _isSelected; }
				set { UpdateProperty(ref _isSelected, value); }
			}
		}

		[Fact]
		public void UpdatePropertyNotifiesUnderThePropertyNameOnlyWhenTheValueChanges()
		{
			var item = new Item();
			var names = new List<string>();
			item.PropertyChanged += (s, e) => names.Add(e.PropertyName);

			item.Label = "a";
			item.Label = "a";
			item.Label = null;
			item.Label = null;
			item.IsSelected = true;
			item.IsSelected = true;

			Assert.Equal(new[] { "Label", "Label", "IsSelected" }, names);
			Assert.Null(item.Label);
			Assert.True(item.IsSelected);
		}
	}
}
