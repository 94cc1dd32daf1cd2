/*
 * Backs the options screen, with settings for the colour palette, language list, library folder
 * and double-click action, plus cache clearing, licensing and update checks. Most properties read
 * and write Settings.Default directly, so a change made here is at once the stored value. The
 * license members form a loop: CheckLicense loads the license file, may show a trial dialog, and
 * then either publishes Messages.Init or opens EnterLicense and checks again. ValidateLicense
 * writes the license file only when a code is valid. The LicenseViewModel dialog opened by
 * EnterLicense can therefore change what the next LoadLicense reads.
 */
using AlfaNetSoft.Common;
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Helpers;
using Kindlian.Properties;
using Kindlian.Strings;
using Kindlian.Views;
using LogicNP.CryptoLicensing;
using MagpieUpdater.Services;
using MahApps.Metro.Controls.Dialogs;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using SchwabenCode.QuickIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Kindlian.ViewModels
{
  public class OptionsViewModel : Caliburn.Micro.Screen
  {
    #region Vars....

    private readonly IEnumerable<Swatch> swatches;
    private readonly ICommand toggleBaseCommand;
    private readonly ICommand navigateCommand;
    private bool isTrial;

    private Langauge[] languages;

    //keeps updater object
    private Updater updater;

    private string[] doubleClickEvents;

    #endregion

    #region Ctor

    public OptionsViewModel()
    {
      // The command parameter is cast to bool, with true meaning the light palette, so binding any
      // other type throws when the command runs.
      toggleBaseCommand = new DelegateCommand(o => ApplyBase((bool)o));
      navigateCommand = new DelegateCommand(o =>
      {
        try
        {
          // The parameter's string is handed to the shell, which opens it with its default
          // handler. Errors are shown to the user rather than thrown back to the binding.
          Process.Start(o.ToString());
        }
        catch (Exception ex)
        {
          ShowMessage.ShowError(ex.Message);
        }
      });

      // Each entry pairs a display name with its code string from the resources, and the array
      // order is the order offered to the user.
      languages = new[]
      {
        new Langauge(Strings.Strings.English, Strings.Strings.EN),
        new Langauge(Strings.Strings.Albanian, Strings.Strings.AL),
        new Langauge(Strings.Strings.German, Strings.Strings.GED),
        new Langauge(Strings.Strings.French, Strings.Strings.FR),
        new Langauge(Strings.Strings.Turkish, Strings.Strings.TR),
        new Langauge(Strings.Strings.Spanish, Strings.Strings.ES),
        new Langauge(Strings.Strings.Italian, Strings.Strings.IT),
        new Langauge(Strings.Strings.Swedish, Strings.Strings.SV),
        new Langauge(Strings.Strings.Dutch, Strings.Strings.Nld),
        new Langauge(Strings.Strings.Portugus, Strings.Strings.Ptg),
        new Langauge(Strings.Strings.ChineseRed, Strings.Strings.TW),
        new Langauge(Strings.Strings.ChineseTra, Strings.Strings.ZHO)
      };

      // The order matters. A position in this array is the value stored as
      // SelectedDoubleClickIndex: 0 opens the book for reading, 1 opens the book editor.
      doubleClickEvents = new[]
      {
        Strings.Strings.MouseDoubleClickReadContinue,
        Strings.Strings.MouseDoubleClickReadFromStart
      };

      // The swatch list is read once per instance and then served through Swatches.
      swatches = new SwatchesProvider().Swatches;
    }

    protected override void OnViewLoaded(object view)
    {
      //adjust the palette state                        
      ApplyBase(Settings.Default.IsLightPalette);
      // The stored settings are applied again each time the view loads, so the palette matches
      // them. Only the primary colour is replaced here, not the accent.
      ApplyPrimary(Swatches.FirstOrDefault(s => s.Name == Settings.Default.PaletteName));

      base.OnViewLoaded(view);
    }
    #endregion

    #region Base Color (Light/Dark Mode

    public IEnumerable<Swatch> Swatches => swatches;

    public ICommand ToggleBaseCommand => toggleBaseCommand;

    public ICommand Navigate => navigateCommand;

    private static void ApplyBase(bool isLight)
    {
      // SetLightDark takes a dark flag, so the value is negated: isLight true becomes false, which
      // selects the light theme.
      new PaletteHelper().SetLightDark(!isLight);
    }

    #endregion

    #region Color Pallet

    /// <summary>
    /// Apply a primary color
    /// </summary>
    private static void ApplyPrimary(Swatch swatch)
    {
      new PaletteHelper().ReplacePrimaryColor(swatch);
    }

    private static void ApplyAccent(Swatch swatch)
    {
      new PaletteHelper().ReplaceAccentColor(swatch);
    }

    /// <summary>
    /// The currently selected swatch
    /// </summary>
    public Swatch SelectedSwatch
    {
      // No swatch is cached; the getter searches by the stored name each time and returns null
      // when no name matches.
      get { return Swatches.FirstOrDefault(s => s.Name == Settings.Default.PaletteName); }
      set
      {
        // A null selection leaves the stored palette name and the current colours unchanged.
        if (value != null)
        {
          Settings.Default.PaletteName = value.Name;
          NotifyOfPropertyChange(() => SelectedSwatch);
          ApplyPrimary(value);
          // One swatch sets both the primary and the accent colour.
          ApplyAccent(value);
        }
      }
    }
    #endregion

    #region Properties...

    /// <summary>
    /// Available languages
    /// </summary>        
    public Langauge[] Languages
    {
      get { return languages; }
      set { languages = value; }
    }

    /// <summary>
    /// Program Title
    /// </summary>
    public string ProgramTitle => IoC.Get<IApplicationInfo>().TitleVersion;

    /// <summary>
    /// Select folder
    /// </summary>
    public void SelectPath()
    {
      // The dialog opens at the current library path, and cancelling leaves the setting as it was.
      FolderBrowserDialog fbd = new FolderBrowserDialog { SelectedPath = Settings.Default.LibraryPath };

      if (fbd.ShowDialog() == DialogResult.OK)
      {
        Settings.Default.LibraryPath = fbd.SelectedPath;
      }
    }

    /// <summary>
    /// MouseDoubleClick events
    /// </summary>
    public string[] EventsMouseDoubleClick
    {
      get { return doubleClickEvents; }
      set { doubleClickEvents = value; }
    }

    /// <summary>
    /// Selected MouseDoubleClick 
    /// </summary>
    public int SelectedDoubleClickIndex
    {
      get => Settings.Default.SelectedDoubleClickIndex;
      set
      {
        // The index is stored as given, with no check against the length of
        // EventsMouseDoubleClick.
        Settings.Default.SelectedDoubleClickIndex = value;
        NotifyOfPropertyChange(() => SelectedDoubleClickIndex);
      }
    }
    #endregion

    #region CleareCache    

    /// <summary>
    /// Clear cached data
    /// </summary>
    public async void ClearCache()
    {
      // The method goes on only when the user answers affirmatively.
      if (await ShowMessage.ShowQuestionMessage(Strings.Strings.ClearCache + ":" + "Kindlian_", Strings.Strings.ClearCaheQuest) != MessageDialogResult.Affirmative)
      {
        return;
      }

      try
      {
        // The query walks every subfolder of the program library and suppresses enumeration
        // errors. It keeps files whose extension, lower-cased, is .json, so both "a.JSON" and
        // "a.json" match.
        IEnumerable<QuickIOFileInfo> fn = from f in new QuickIODirectoryInfo(AlfaNetSoft.Common.IOHelper.ProgramLibraryPath).EnumerateFiles("*.*", SearchOption.AllDirectories, QuickIOEnumerateOptions.SuppressAllExceptions)
                                          where f.FullName != null && Path.GetExtension(f.FullName).ToLower() == ".json"
                                          select f;
        // Files are deleted one at a time. A failing delete ends the loop, so files deleted before
        // it stay deleted and the rest remain.
        foreach (QuickIOFileInfo item in fn)
        {
          await QuickIOFile.DeleteAsync(item.FullName);
        }
      }
      catch (Exception ex)
      {
        ShowMessage.ShowError(ex.Message);
      }
    }
    #endregion

    #region License...    

    /// <summary>
    /// is trial period
    /// </summary>    
    public bool IsTrial
    {
      get { return isTrial; }
      set
      {
        isTrial = value;
        NotifyOfPropertyChange(() => IsTrial);
      }
    }

    public const string ValidationKey =
          "AMAAMACJuEaB12LZcBKsmGl+mTOWt/hZ6dQF+rnJKVAbBCLLzhRx0mHOnOQwZpVar3SJD2UDAAEAAQ==";

    public static void BuyNow()
    {
      try
      {
        Process.Start("https://store.example/order");
      }
      catch (Exception ex)
      {
        ShowMessage.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// enter license
    /// </summary>
    public async Task EnterLicense()
    {
      // The license is loaded from file once before the dialog and again after it, so a license
      // saved while the dialog was open is picked up.
      CryptoLicense crypto = LoadLicense();
      LicenseViewModel licenseView = new LicenseViewModel(crypto);
      await licenseView.Show(new LicenseView());

      crypto = LoadLicense();
      // Only a valid license that is not an evaluation license counts as a purchase, which clears
      // trial mode and refreshes the program title.
      if (!crypto.IsEvaluationLicense() && crypto.Status == LicenseStatus.Valid)
      {
        await ShowMessage.ShowSimpleMessage(Strings.Strings.PurchasedLicense, Strings.Strings.ActivatedLicense);

        IsTrial = false;
        NotifyOfPropertyChange(() => ProgramTitle);

        //Update program title.
        IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.UpdateTitle);
      }
    }

    /// <summary>
    /// Check license status
    /// </summary>
    public static async Task CheckLicense()
    {
      CryptoLicense crypto = LoadLicense();
      if (crypto.IsEvaluationLicense())
      {
        // The flag is set on the OptionsViewModel instance resolved from the container, not on an
        // instance passed in.
        IoC.Get<OptionsViewModel>().IsTrial = true;
        string message = Strings.Strings.TrialModeMessage;
        if (crypto.Status == LicenseStatus.Valid)
          message += Environment.NewLine + string.Format(Strings.Strings.DaysLeftMessage, crypto.RemainingUsageDays, crypto.MaxUsageDays);
        else
          message += Environment.NewLine + Strings.Strings.TrialExpired;

        // The last argument is true when the trial license is no longer valid.
        MessageDialogResult result = await ShowMessage.ShowSimpleMessage2(Strings.Strings.TrialModeTitle, string.Format(message), (crypto.Status != LicenseStatus.Valid));

        switch (result)
        {
          case MessageDialogResult.Negative:
            // A negative answer shuts down the application.
            System.Windows.Application.Current.Shutdown();
            return;

          case MessageDialogResult.FirstAuxiliary:
            // After the purchase page opens, the whole check runs again, which reloads the license
            // from file.
            BuyNow();
            await CheckLicense();
            return;
        }
      }

      // This is reached for non-evaluation licenses and for trial dialogs closed with any other
      // answer. The method repeats license entry and the check until the license is valid or the
      // user shuts down.
      if (crypto.Status == LicenseStatus.Valid)
      {
        IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.Init);
      }
      else
      {
        await IoC.Get<OptionsViewModel>().EnterLicense();
        await CheckLicense();
      }
    }

    /// <summary>
    /// Load license info
    /// </summary>
    /// <returns>crypto</returns>
    public static CryptoLicense LoadLicense()
    {
      // Each call builds a new license object from the file at LICENSE_PATH, with nothing cached
      // between calls.
      CryptoLicense crypto = new CryptoLicense(LicenseStorageMode.ToFile, ValidationKey)
      {
        FileStoragePath = Kindlian.Helpers.IOHelper.LICENSE_PATH
      };

      crypto.Load();
      return crypto;
    }

    public static LicenseStatus ValidateLicense(string signture)
    {
      CryptoLicense crypto = LoadLicense();
      crypto.LicenseCode = signture;

      crypto.ValidateSignature();
      if (crypto.Status == LicenseStatus.Valid)
      {
        // Only a valid code is saved, so an invalid entry leaves the stored license file as it
        // was.
        crypto.Save();
      }

      return crypto.Status;
    }

    #endregion

    #region Check Update...

    public Updater Updater
    {
      get
      {
        // The updater is created on first access, with application id 1, and reused afterwards.
        if (updater == null)
        {
          updater = new Updater(MakeAppInfo(1), null, null);
        }

        return updater;
      }
    }

    public void CheckUpdate() => Updater.ForceCheckInBackground(null, false);

    /// <summary>
    /// Magpie branding is turned off for the update dialogs.
    /// </summary>
    private static AppInfo MakeAppInfo(int id) => new AppInfo(Strings.Strings.Magpie_AppName, id)
    {
      DisableMagpieBranding = true
    };

    #endregion
  }
}
