/*
 * Acts as a splash page: the constructor loads the cached activity places into the shared
 * App.activityList, starts a web API activity update in the background, and replaces itself with
 * MainPage once that task ends. The generated InitializeComponent builds the layout: a centered
 * image and a bold white title over a colored background with no navigation bar.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Threading.Tasks;
namespace Almohaseb3Mobile
{
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("/Users/seltevio/Projects/Almohaseb3Mobile/Almohaseb3Mobile/WelcomePage.xaml")]
	public partial class WelcomePage : global::Xamarin.Forms.ContentPage
	{
		private const string productPath = "products.txt";
		public WelcomePage()
		{
			InitializeComponent();
			if (Xamarin.Forms.DependencyService.Get<RemoteBusinessManager.IFileService>().IsFileExist(productPath))
			{
				App.activityList = GetSerializedList();
				// Deserialization can return null, so an empty collection is put in its place;
				// when the file is absent, App.activityList is left untouched here.
				if (App.activityList == null)
				{
					App.activityList = new System.Collections.ObjectModel.ObservableCollection<RemoteBusinessManager.ActivityPlace>();
				}
			}
			Task.Run(async () =>
			{
				return await new RemoteBusinessManager.WebApiServices().UpdateActivities();
			}).ContinueWith(x =>
			{
				ShowMainPage();
			});
		}
		void ShowMainPage()
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				// MainPage is inserted beneath this page before popping, so Back cannot return to
				// the splash; both calls touch navigation and so run on the main thread.
				Navigation.InsertPageBefore(new MainPage(App.activityList), this);
				Navigation.PopAsync();
			});
		}
		System.Collections.ObjectModel.ObservableCollection<RemoteBusinessManager.ActivityPlace>  GetSerializedList()
		{
			var json = Xamarin.Forms.DependencyService.Get<RemoteBusinessManager.IFileService>().GetUserFile(productPath);
		 
			var activities = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<RemoteBusinessManager.ActivityPlace>>(json);
			return activities;
		}
	}

}
namespace Almohaseb3Mobile
{
	using System;
	using System.Reflection;
	using System.Collections.ObjectModel;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Xamarin.Forms.Xaml.Diagnostics;
	public partial class WelcomePage : global::Xamarin.Forms.ContentPage
	{
		
		/// <summary>
		/// Loads the XAML at runtime when a resource loader or file provider can supply it;
		/// otherwise builds the same tree in code.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			if (Xamarin.Forms.Internals.ResourceLoader.IsEnabled && Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(WelcomePage).GetTypeInfo().Assembly.GetName(), ResourcePath = "WelcomePage.xaml", Instance = this }))
			{
				__InitComponentRuntime();
				return;
			}
			if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(GetType()) != null)
			{
				__InitComponentRuntime();
				return;
			}
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(this, new global::System.Uri("/Users/seltevio/Projects/Almohaseb3Mobile/Almohaseb3Mobile/WelcomePage.xaml" + ";assembly=" + "Almohaseb3Mobile.Android", global::System.UriKind.RelativeOrAbsolute), 2, 2);
			global::Xamarin.Forms.Internals.INameScope mergedNamescope = Xamarin.Forms.Internals.NameScope.GetNameScope(this);
			if (mergedNamescope is null)
			{
				mergedNamescope = new global::Xamarin.Forms.Internals.NameScope();
			}
			global::Xamarin.Forms.Internals.NameScope namescope = mergedNamescope as global::Xamarin.Forms.Internals.NameScope;
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, namescope);
			var __result0 = new global::Xamarin.Forms.Color(.1921568661928177, .6274510025978088, .9960784316062927, 1.0);
			this.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, __result0);
			this.SetValue(global::Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);
			var image = new global::Xamarin.Forms.Image();
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(image, new global::System.Uri("/Users/seltevio/Projects/Almohaseb3Mobile/Almohaseb3Mobile/WelcomePage.xaml" + ";assembly=" + "Almohaseb3Mobile.Android", global::System.UriKind.RelativeOrAbsolute), 5, 8);
			var label = new global::Xamarin.Forms.Label();
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(label, new global::System.Uri("/Users/seltevio/Projects/Almohaseb3Mobile/Almohaseb3Mobile/WelcomePage.xaml" + ";assembly=" + "Almohaseb3Mobile.Android", global::System.UriKind.RelativeOrAbsolute), 6, 8);
			var absoluteLayout = new global::Xamarin.Forms.AbsoluteLayout();
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(absoluteLayout, new global::System.Uri("/Users/seltevio/Projects/Almohaseb3Mobile/Almohaseb3Mobile/WelcomePage.xaml" + ";assembly=" + "Almohaseb3Mobile.Android", global::System.UriKind.RelativeOrAbsolute), 4, 4);
			image.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5,0.5,AbsoluteLayout.AutoSize,AbsoluteLayout.AutoSize));
			image.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional);
			image.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.Center);
			image.SetValue(global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("accountant3"));
			absoluteLayout.Children.Add(image);
			label.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5,0.95,AbsoluteLayout.AutoSize,AbsoluteLayout.AutoSize));
			label.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional);
			label.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.End);
			label.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0, -50, 0, 0));
			label.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.White);
			label.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("40"));
			label.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
			label.SetValue(global::Xamarin.Forms.Label.TextProperty, "Almohaseb3");
			label.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
			absoluteLayout.Children.Add(label);
			this.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, absoluteLayout);
		}
		
		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(WelcomePage));
		}
	}
}
