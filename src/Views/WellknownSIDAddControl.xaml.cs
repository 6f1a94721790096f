/*
 * Filter-rule editor bound to an AccountPickerViewModel built from the rule and a show-results
 * flag. A menu click copies the clicked item's data text into WellKnownAccountName. The button
 * opens the Active Directory object picker, turns each selected object's fetched objectSid into
 * SID text, and stores the SIDs joined by semicolons in FilterString, replacing its previous
 * value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Security.Principal;
using PermissionsReporter.Model;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Tulpep.ActiveDirectoryObjectPicker;
using System.Runtime.InteropServices;

namespace Views
{
	/// <summary>
	/// Interaction logic for WellknownSIDAddControl.xaml
	/// </summary>
	public sealed partial class WellknownSIDAddControl : UserControl , IFilterEditor
	{
		public WellknownSIDAddControl()
		{
			InitializeComponent();
		}

		public WellknownSIDAddControl(PermissionsReporter.Model.FilterRule frule, bool showresults) :this()
		{
			this.DataContext = new AccountPickerViewModel(frule, showresults);
		}


		AccountPickerViewModel ModelView { get => (AccountPickerViewModel)this.DataContext; }

		private void miFilter_ItemClick(object sender, RadRoutedEventArgs e)
		{
			RadMenuItem mitem = e.OriginalSource as RadMenuItem;

			if (mitem != null)
			{
				

				string str = mitem.DataContext.ToString();

				// Empty text is ignored, so WellKnownAccountName keeps its current value.
				if(!string.IsNullOrEmpty(str))
				{

					ModelView.WellKnownAccountName = str;
				}
			}
		}

		private  void BtnNoDAcl_Click(object sender, RoutedEventArgs e)
		{
		
			 

			try
			{

				DirectoryObjectPickerDialog dig = new DirectoryObjectPickerDialog()
				{
					AllowedObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups,
					DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups,
					AllowedLocations = Locations.All,
					DefaultLocations = Locations.JoinedDomain,
					MultiSelect = true,
					ShowAdvancedView = true,// без этого параметр AttributesToFetch не сработает. Т.е. без этого параметра работает высокая производительность
					AttributesToFetch = new Collection<string> { "objectSid" },
				};
				if (dig.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{

					List<string> selected = new List<string>();

					// Objects with no fetched attributes are skipped, and a SID that fails to
					// parse is silently dropped, so FilterString may hold fewer entries than were
					// picked.
					foreach (var item in dig.SelectedObjects.Where((a) => a.FetchedAttributes.Length != 0))
					{
						try
						{
							 // Index 0 is objectSid, the only attribute requested, and the binary
							 // SID is rendered in its S-1-5-... text form.
							 SecurityIdentifier si = new SecurityIdentifier((byte[])item.FetchedAttributes[0], 0);

							selected.Add(si.Value);
						}
						catch (Exception)
						{


						}
					}

				
					// If no valid SID was picked, this sets FilterString to an empty string.
					ModelView.FilterString = string.Join(";", selected);



				}
			}
			catch (COMException com)
			{
				Notifier.Info($"Ошибка {com.Message}- ({com.ErrorCode})" , false);
			}
			catch (Exception ex)
			{
				Notifier.Info( "Ошибка в идентификаторе безопасности " + ex.Message  + ". Попробуйте ввести идентификаторы безопасности вручную",false);

			
			}
		}
	}
}
