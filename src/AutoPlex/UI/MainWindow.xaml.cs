using F4U.Common;
using PelraVik;
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AutoPlex.Auth;
using AutoPlex.Config;
using AutoPlex.Config.Rule;
using AutoPlex.RuleControl;
using AutoPlex.UI.ViewModel;
using WMPLib;
using Label = System.Windows.Controls.Label;

namespace AutoPlex.UI;

public partial class MainWindow : Window
{
    private RuleType currentRuleType;
    private DispatcherTimer? dispatcherTimer;

    private WindowsMediaPlayer windowsMediaPlayer = new WindowsMediaPlayer();

    public ObservableCollection<BettingViewItem> BettingItemCollection { get; set; } = new ObservableCollection<BettingViewItem>();
    public ObservableCollection<MainMoneyViewItem> CurrentMoneySetCollection { get; set; } = new ObservableCollection<MainMoneyViewItem>();

    private int currentMoneyRow = -1;
    private int currentMoneyColumn = -1;

    public MainWindow()
    {
        InitializeComponent();
    }

    private void OnLanguageChanged( Localization.Language language )
    {
        Language_Changed();

        AppConfig.Instance.Language = Enum.GetName( typeof( Localization.Language ), Localization.GetCurrentLanguage() ) ?? "";
    }

    private void Language_Changed()
    {
        HelpButton.Content = Localization.Translate( "HELP" );
        HintAssist.SetHint( UrlComboBox, Localization.Translate( "SITE_URL" ) );

        RealBetSwitchLabel.Content = Localization.Translate( "REAL_BET" );
        RealBetSwitchLabel.Content = Localization.Translate( RealBetSwitch.IsChecked == true ? "REAL_BETTING" : "VIRTUAL_BETTING" );
        BetEnableSwitchLabel.Content = Localization.Translate( BetEnableSwitch.IsChecked == true ? "BETTING_RUNNING" : "BETTING_PAUSED" );
        ReverseBetSwitchLabel.Content = Localization.Translate( ReverseBetSwitch.IsChecked == true ? "REVERSE_BETTING" : "POSITIVE_BETTING" );
        MultiplayModeSwitchLabel.Content = Localization.Translate( "MULTIPLAY_MODE" );
        TableChangeSwitchLabel.Content = Localization.Translate( "MOVING" );

        BalanceLabel.Content = Localization.Translate( "BALANCE" );
        ProfibitLabel.Content = Localization.Translate( "PROFIBIT" );
        BetMoneyLabel.Content = Localization.Translate( "BETTING_AMOUNT" );

        TakingProfibitLabel.Content = Localization.Translate( "TAKING_PROFIBIT" );
        CuttingLossLabel.Content = Localization.Translate( "CUTTING_LOSS" );

        ElapsedTimeLabel.Content = Localization.Translate( "ELAPSED_TIME" );

        HintAssist.SetHint( RuleTypeComboBox, Localization.Translate( "BETTING_TYPE" ) );
        HintAssist.SetHint( MoneyTypeComboBox, Localization.Translate( "MONEY_TYPE" ) );
        HintAssist.SetHint( MoneyFileComboBox, Localization.Translate( "MONEY_FILE" ) );

        StepDataGrid.Columns[ 0 ].Header = Localization.Translate( "STEP" );
        StepDataGrid.Columns[ 1 ].Header = Localization.Translate( "WIN_LOSS" );
        for ( int i = 0; i < 3; i++ )
        {
            StepDataGrid.Columns[ i + 2 ].Header = string.Format( Localization.Translate( "MONEY_" ) , i + 1 );
        }

        BettingDataGrid.Columns[ 0 ].Header = Localization.Translate( "TABLE_NAME" );
        BettingDataGrid.Columns[ 1 ].Header = Localization.Translate( "SIDE" );
        BettingDataGrid.Columns[ 2 ].Header = Localization.Translate( "AMOUNT" );
        BettingDataGrid.Columns[ 3 ].Header = Localization.Translate( "STATUS" );

        StartButton.Content = Localization.Translate( "START" );
        StopButton.Content = Localization.Translate( "STOP" );
        SaveButton.Content = Localization.Translate( "SAVE" );
        ExitButton.Content = Localization.Translate( "EXIT" );
        ResetButton.Content = Localization.Translate( "RESET" );
        SettingButton.Content = Localization.Translate( "SETTING" );

        PatternControl.LoadLanguageResource();
        StepPatternControl.LoadLanguageResource();
        ImpulseControl.LoadLanguageResource();
        PatternProbabilityControl.LoadLanguageResource();
        DoubleProbabilityControl.LoadLanguageResource();
        TiePairControl.LoadLanguageResource();
        VerticalSheetControl.LoadLanguageResource();
        SheetProbabilityControl.LoadLanguageResource();

        ( LogListView.View as GridView )!.Columns[ 0 ].Header = Localization.Translate( "LOG" );

        UpdateTitleBar();
        UpdateRemainedTime();
    }

    private void UpdateTitleBar()
    {
        TitleLabel.Content = Localization.Translate( "APP_NAME" );
#if DEBUG
        this.Title = App.AppBuildTime + " .D";
#else
                Title = App.AppBuildTime;
#endif
        this.Title += $" [{AppConfig.Instance?.AppAccount?.Id}]";
    }

    private void UpdateRemainedTime( uint remainedTime = 0 )
    {
        string? format;

        if ( remainedTime == 0u )
        {
            remainedTime = ( null == AppClient.Instance ) ? 0u : AppClient.Instance!.RemainedTime;
        }

        format = Localization.Translate( "REMAINED_TIME_FORMAT" );

        if ( !string.IsNullOrEmpty( format ) )
        {
            RemainedTimeLabel.Content = string.Format( format, TimeSpan.FromSeconds( remainedTime ) );
        }
    }

    private async void AppMainWindow_Loaded( object sender, RoutedEventArgs e )
    {
        Visibility = Visibility.Hidden;
        Visibility = Visibility.Visible;
        Opacity = 100;
        ShowInTaskbar = true;
        RealBetSwitch.IsEnabled = AppClient.Instance.VirtualModeAllowed;

        LoadConfigs();
        BindConfigs();

        Language_Changed();
        Localization.AddLanguageChangedHandler( OnLanguageChanged );

        SetEventHandlers();
    }

    private void SetEventHandlers()
    {
        if ( AppClient.Instance != null )
        {
            AppClient.Instance.ErrorCodeChanged += ( sender, e ) =>
            {
                if ( e.Status == AppErrorCode.Success || ( int ) e.Status < 0 ) return;

                Dispatcher.Invoke( () =>
                {
                    string? message;

                    switch ( e.Status )
                    {
                        case AppErrorCode.UsageExpired:
                            message = Localization.Translate( "MSG_USAGE_EXPIRED" );
                            break;

                        case AppErrorCode.UserBlocked:
                            message = Localization.Translate( "MSG_BLOCKED_ACCOUNT" );
                            break;

                        case AppErrorCode.LoginDuplicated:
                        case AppErrorCode.SessionOut:
                            message = Localization.Translate( "MSG_DUPLICATED_LOGIN" );
                            break;

                        default:
                            message = Localization.Translate( "MSG_SERVER_DISCONNECTED" );
                            break;
                    }

                    if ( !string.IsNullOrEmpty( message ) )
                    {
                        MessageBoxHelper.ShowTimedMessageBox( this, 10u, message, "알림", MessageBoxButton.OK, MessageBoxImage.None );
                    }

                    Close();
                } );
            };

            AppClient.Instance.StartKeepAlive();

            Action<uint> applyRemainedTime = remainedTime =>
                {
                    UpdateRemainedTime( remainedTime );
                };

            AppClient.Instance.RemainedTimeChanged += ( sender, remainedTime ) => Dispatcher.Invoke( () => applyRemainedTime( remainedTime ) );
            AppClient.Instance.VirtualModeAllowedChanged += ( _, allowed ) =>
            {
                Dispatcher.Invoke( () =>
                {
                    if ( !allowed )
                    {
                        if ( RealBetSwitch.IsChecked == false )
                        {
                            BetEnableSwitch.IsChecked = false;
                            RealBetSwitch.IsChecked = true;
                        }

                        RealBetSwitch.IsEnabled = false;
                    }
                    else
                    {
                        if ( RealBetSwitch.IsEnabled ) return;

                        RealBetSwitch.IsEnabled = true;
                    }
                } );
            };

            AppClient.Instance.RealTimeMessageReceived += async ( _, message ) => await Dispatcher.Invoke( async () => await MessageWindow.Instance.ShowMessage( message, this ) );

            applyRemainedTime( AppClient.Instance!.RemainedTime );
        }

        AutoBetController.Instance().LogMessage += async ( _, str, logLevel ) => await Dispatcher.Invoke( async () =>
        {
            string text = "[" + DateTime.Now.ToString( "T" ) + "]  " + str;

            if ( LogListView.Items.Count >= 2000 )
            {
                int removeCount = LogListView.Items.Count - 2000 + 1;

                for ( int i = 0; i < removeCount; i++ )
                {
                    LogListView.Items.RemoveAt( 0 );
                }
            }

            await LogWriter.Instance.LogAsync( text + "\r\n" );

            LogListView.Items.Add( 
                new {  
                    Text = text,
                    Background = (  ( Func<SolidColorBrush> ) ( ()=>
                    {
                        return logLevel switch
                        {
                            LogLevel.Information => Brushes.Blue,
                            LogLevel.FireCrack => Brushes.MediumVioletRed,
                            LogLevel.Error => Brushes.Red,
                            LogLevel.Update => Brushes.ForestGreen,
                            _ => Brushes.Black,
                        };

                    } ) )(),
                    Foreground = Brushes.White

                } );
            LogListView.SelectedItem = LogListView.Items.GetItemAt( LogListView.Items.Count - 1 );
            LogListView.ScrollIntoView( LogListView.SelectedItem );
        } );

        AutoBetController.Instance().SessionReset += _ =>
        {
            Action action = () =>
            {
                UrlComboBox.IsEnabled = false;
                StartButton.IsEnabled = false;
                StopButton.IsEnabled = true;
                BettingItemCollection.Clear();
                UpdateMoneyBettingResult();
                UpdateMoneyRuleResult();
            };

            if ( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke( () =>
                {
                    action();
                } );
            }
            else
            {
                action();
            }
        };

        AutoBetController.Instance().AutoStopRequested += ( _, isWindowClosing ) =>
        {
            Action action = () =>
            {
                UrlComboBox.IsEnabled = true;
                StartButton.IsEnabled = true;
                StopButton.IsEnabled = false;
                dispatcherTimer?.Stop();
            };

            if ( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke( () =>
                {
                    action();
                } );
            }
            else
            {
                action();
            }
        };

        AutoBetController.Instance().UrlDetected += ( _, url ) =>
        {
            if ( AppConfig.Instance?.GameSite?.RecentUrls is not List<string> recentUrls ) return;

            string? existUrl = recentUrls.FirstOrDefault( item => url == item );

            if ( existUrl is not ( null or "" ) ) return;

            recentUrls.Add( url );

            if ( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke( () =>
                {
                    return UrlComboBox.Items.Add( url );
                } );
            }
            else
            {
                UrlComboBox.Items.Add( url );
            }
        };

        AutoBetController.Instance().BalanceChanged += ( _, amount ) =>
        {
            if ( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke( () =>
                {
                    return BalanceTextBox.Text = $"{amount:n0}";
                } );
            }
            else
            {
                BalanceTextBox.Text = $"{amount:n0}";
            }
        };

        AutoBetController.Instance().ProfitChanged += ( _, profitMoney ) =>
        {
            Action action = () =>
            {
                ProfibitTextBox.Text = $"{profitMoney:n0}";
                ProfibitTextBox.Foreground = new SolidColorBrush( profitMoney > 0 ? Colors.Blue : ( profitMoney < 0 ? Colors.Red : Colors.Black ) );
            };

            if ( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke( () =>
                {
                    action();
                } );
            }
            else
            {
                action();
            }
        };

        AutoBetController.Instance().VirtualTotalChanged += ( _, amount ) =>
        {
            if ( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke( () =>
                {
                    BetMoneyTextBox.Text = $"{amount:n0}";
                } );
            }
            else
            {
                BetMoneyTextBox.Text = $"{amount:n0}";
            }
        };

        AutoBetController.Instance().BetPlaced += On_BetResult;
        AutoBetController.Instance().BettingStopped += ( _, requrestCallBack ) =>
        {
            Action action = () =>
            {
                BetEnableSwitch.IsChecked = false;

                if ( !requrestCallBack ) return;
                if ( AppSetting.Instance?.OtherSet.EarnStopMusicEnable is not true ) return;

                windowsMediaPlayer.URL = "Sounds/Cele.mp3";
                windowsMediaPlayer.controls.play();
            };

            if ( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke( () => action() );
            }
            else
            {
                action();
            }
        };
        AutoBetController.Instance().ProfitChangeRequested += OnFirecrack;
        AutoBetController.Instance().TableEvent += ( _, state ) =>
        {
            void action()
            {
                if ( !Dispatcher.CheckAccess() )
                {
                    Dispatcher.Invoke( () => UpdateState( state ) );
                }
                else
                {
                    UpdateState( state );
                }
            }

            action();
        };
    }

    private void OnFirecrack( object sender, long firecrackMoney, long profibtMoney, ref bool fireCracked )
    {
        OtherSet? otherSet = AppSetting.Instance?.OtherSet;

        if ( otherSet is not null )
        {
            if ( !otherSet.EarnFirecrackEnable ) return;
            if ( otherSet.FireEarnMoney == 0 ) return;
            if ( profibtMoney < firecrackMoney + ( long ) otherSet.FireEarnMoney ) return;

            fireCracked = true;

            if ( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke( () => FireCrackWindow.Instance.Start( this, 25 ) );
            }
            else
            {
                FireCrackWindow.Instance.Start( this, 25 );
            }
        }
    }

    private void UpdateState( TableEvent state, params object[] args )
    {
        if ( AutoBetController.Instance().GetProgression().Strategy is null ) return;

        switch ( currentRuleType )
        {
            case RuleType.Pattern:
                break;
            case RuleType.StepPattern:
                break;
            case RuleType.Impulse:
                break;
            case RuleType.PatternProbability:
                PatternProbabilityControl.UpdateState( AutoBetController.Instance().GetProgression().Strategy, state, args );
                break;
            case RuleType.DoublePatternProbability:
                DoubleProbabilityControl.UpdateState( AutoBetController.Instance().GetProgression().Strategy, state, args );
                break;
            case RuleType.SheetProbability:
                SheetProbabilityControl.UpdateState( AutoBetController.Instance().GetProgression().Strategy, state, args );
                break;
            case RuleType.TiePairCombination:
                break;
            case RuleType.VerticalSheet:
                break;
            default:
                break;
        }

    }

    private void On_BetResult( object sender, string table, string name )
    {
        if ( !Dispatcher.CheckAccess() )
        {
            Dispatcher.Invoke( () => On_BetResult( sender, table, name ) );
            return;
        }
        else
        {
            BetRecord currentBet = AutoBetController.Instance().GetProgression().CurrentBet;

            switch ( currentBet.Status )
            {
                case DisplayMode.Requested:
                    UpdateState( TableEvent.BettingStarted );
                    break;

                case DisplayMode.Result:
                    UpdateState( TableEvent.BettingSuccess, currentBet.Outcome, currentBet.Payout );
                    break;
            }

            BettingViewItemStatus resultStatus = BettingViewItemStatus.None;
            string? resultString = "";

            switch ( currentBet.Status )
            {
                case DisplayMode.Requested:
                case DisplayMode.Ready:
                    resultStatus = BettingViewItemStatus.Pending;
                    resultString = "BET_STATUS_REQUESTED";
                    break;

                case DisplayMode.Punched:
                    resultStatus = BettingViewItemStatus.Done;
                    resultString = "BET_STATUS_SUCCESS";
                    break;

                case DisplayMode.Result:
                    switch ( currentBet.Outcome )
                    {
                        case 'L':
                            resultString = "BET_STATUS_LOSS";
                            resultStatus = BettingViewItemStatus.Loss;
                            break;

                        case 'T':
                            resultString = "BET_STATUS_TIE";
                            resultStatus = BettingViewItemStatus.Tie;
                            break;

                        case 'W':
                            resultString = "BET_STATUS_WIN";
                            resultStatus = BettingViewItemStatus.Win;
                            break;
                    }
                    break;

                case DisplayMode.Canceled:
                    resultStatus = BettingViewItemStatus.Cancel;
                    resultString = "BET_STATUS_CANCELLED";
                    break;

                case DisplayMode.Failed:
                    resultStatus = BettingViewItemStatus.Fail;
                    resultString = "BET_STATUS_FAIL";
                    break;
            }

            string? text = Localization.Translate( resultString );

            var existItem = BettingItemCollection.FirstOrDefault( item => currentBet.Id == item.Tag );

            var targetNames = GameAutomation.DescribeBetCode( currentBet.Target );

            if ( existItem is null )
            {
                BettingItemCollection.Insert( 0, new BettingViewItem()
                {
                    Tag = currentBet.Id,
                    TableName = AutoBetController.Instance().ResolveTableName( table ),
                    Target = targetNames,
                    Amount = currentBet.Stake,
                    StatusText = text,
                    Status = resultStatus,
                } );
            }
            else
            {
                existItem.Target = targetNames;
                existItem.Amount = currentBet.Stake;
                existItem.StatusText = text;
                existItem.Status = resultStatus;
            }
        }

        UpdateMoneyBettingResult();
        UpdateMoneyRuleResult();
    }

    private void BindConfigs()
    {
        UrlComboBox.Text = AppConfig.Instance?.GameSite?.Url ?? "";
        MainConfig? mainConfig = AppConfig.Instance?.MainConfig;

        NameValueComboItem<RuleType>.SelectItem( RuleTypeComboBox, mainConfig?.RuleType ?? RuleType.None );
        NameValueComboItem<MoneyType>.SelectItem( MoneyTypeComboBox, mainConfig?.MoneyType ?? MoneyType.None );
        MultiplayModeSwitch.IsChecked = mainConfig!.IsMultiplayMode;
        TableChangeSwitch.IsChecked = mainConfig!.AutoTableChange;

        MoneyFileComboBox.SelectedItem = mainConfig?.MoneyFile ?? "";
        RealBetSwitch.IsChecked = mainConfig?.IsReal == true;
        ReverseBetSwitch.IsChecked = mainConfig?.ReverseBetting == true;
        BetPercentComboBox.SelectedItem = $"{mainConfig?.Percent ?? 100}%";

        if ( ( ulong ) ( mainConfig?.StopEarnMoney ?? 0 ) == 0 )
            TakingProfibitTextBox.Text = "";
        else
            TakingProfibitTextBox.Text = $"{( ulong ) ( mainConfig?.StopEarnMoney ?? 0 ):n0}";
        if ( ( ulong ) ( mainConfig?.StopLossMoney ?? 0 ) == 0 )
            CuttingLossTextBox.Text = "";
        else
            CuttingLossTextBox.Text = $"{( ulong ) ( mainConfig?.StopLossMoney ?? 0 ):n0}";

        BindPatternRule();
        BindRuleControl( NameValueComboItem<RuleType>.GetSelectedItemTag( RuleTypeComboBox ) );

        LanguageComboBox.IsEnabled = false;
        LanguageComboBox.SelectedItem = LanguageComboBox.Items.OfType<ComboBoxItem>().FirstOrDefault( item => item.Tag?.ToString() == Localization.GetCurrentLanguage().ToString() );
        LanguageComboBox.IsEnabled = true;
    }

    private void BindRuleControl( RuleType ruleType )
    {
        if ( currentRuleType == ruleType ) return;

        switch ( currentRuleType )
        {
            case RuleType.Pattern:
                PatternControl.Visibility = Visibility.Hidden;
                break;

            case RuleType.Impulse:
                ImpulseControl.Visibility = Visibility.Hidden;
                break;

            case RuleType.VerticalSheet:
                VerticalSheetControl.Visibility = Visibility.Hidden;
                break;

            case RuleType.StepPattern:
                StepPatternControl.Visibility = Visibility.Hidden;
                break;

            case RuleType.TiePairCombination:
                TiePairControl.Visibility = Visibility.Hidden;
                break;

            case RuleType.PatternProbability:
                PatternProbabilityControl.Visibility = Visibility.Hidden;
                break;

            case RuleType.DoublePatternProbability:
                DoubleProbabilityControl.Visibility = Visibility.Hidden;
                break;
            case RuleType.SheetProbability:
                SheetProbabilityControl.Visibility = Visibility.Hidden;
                break;
            default:
                break;
        }

        switch ( ruleType )
        {
            case RuleType.Pattern:
                PatternControl.Visibility = Visibility.Visible;
                break;

            case RuleType.Impulse:
                ImpulseControl.Visibility = Visibility.Visible;
                break;

            case RuleType.VerticalSheet:
                VerticalSheetControl.Visibility = Visibility.Visible;
                break;

            case RuleType.StepPattern:
                StepPatternControl.Visibility = Visibility.Visible;
                break;

            case RuleType.TiePairCombination:
                TiePairControl.Visibility = Visibility.Visible;
                break;

            case RuleType.PatternProbability:
                PatternProbabilityControl.Visibility = Visibility.Visible;
                break;

            case RuleType.DoublePatternProbability:
                DoubleProbabilityControl.Visibility = Visibility.Visible;
                break;
            case RuleType.SheetProbability:
                SheetProbabilityControl.Visibility = Visibility.Visible;
                break;
            default:
                break;
        }

        currentRuleType = ruleType;
    }

    private void BindPatternRule()
    {
        MainConfig? mainConfig = AppConfig.Instance?.MainConfig;

        PatternControl.Rule = mainConfig?.PatternRule;
        ImpulseControl.Rule = mainConfig?.ImpulseRule;
        VerticalSheetControl.Rule = mainConfig?.VerticalSheetRule;
        StepPatternControl.Rule = mainConfig?.StepPatternRule;
        TiePairControl.Rule = mainConfig?.TiePairRule;
        PatternProbabilityControl.Rule = mainConfig?.PatternProbabilityRule;
        DoubleProbabilityControl.Rule = mainConfig?.DoublePatternProbabilityRule;
        SheetProbabilityControl.Rule = mainConfig?.SheetProbabilityRule;
    }

    private void LoadConfigs()
    {
        LoadMoneyFile();

        foreach ( var item in AppConfig.Instance?.GameSite?.RecentUrls ?? new List<string>() )
        {
            UrlComboBox.Items.Add( item );
        }

        foreach ( var ( type, (requriedVipLevel, name) ) in ConstantCommon.RuleTypeList )
        {
            if ( requriedVipLevel != 0 && AppClient.Instance?.VipLevel != requriedVipLevel ) continue;

            RuleTypeComboBox.Items.Add( new NameValueComboItem<RuleType> ( ConstantCommon.GetRuleTypeName( type ), type ) );
        }

        foreach ( var ( type, (requriedVipLevel, name) ) in ConstantCommon.MoneyTypeList )
        {
            if ( requriedVipLevel != 0 && AppClient.Instance?.VipLevel != requriedVipLevel ) continue;

            MoneyTypeComboBox.Items.Add( new NameValueComboItem<MoneyType>( ConstantCommon.GetMoneyTypeName( type ), type ) );
        }
    }

    private void SettingButton_Click( object sender, RoutedEventArgs e )
    {
        SettingWindow.OpenDialog(this);
    }

    private bool GetUIData( bool ignoreValidationCheck = false )
    {
        if ( !ignoreValidationCheck && UrlComboBox.Text == string.Empty )
        {
            UrlComboBox.Focus();
            return false;
        }
        else if ( !ignoreValidationCheck && !Uri.IsWellFormedUriString( UrlComboBox.Text, UriKind.Absolute ) )
        {
            TextBox? ComboBoxTextBox = ( TextBox ) UrlComboBox.Template.FindName( "PART_EditableTextBox", UrlComboBox );
            ComboBoxTextBox.SelectionStart = 0;
            ComboBoxTextBox.SelectionLength = UrlComboBox.Text.Length;
            ComboBoxTextBox.Focus();
            return false;
        }

        ulong takingProfibit = 0;

        if ( TakingProfibitTextBox.Text != string.Empty && !ulong.TryParse( TakingProfibitTextBox.Text, NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out takingProfibit ) && !ignoreValidationCheck )
        {
            TakingProfibitTextBox.SelectionStart = 0;
            TakingProfibitTextBox.SelectionLength = TakingProfibitTextBox.Text.Length;
            TakingProfibitTextBox.Focus();
            return false;
        }

        if ( !ignoreValidationCheck && takingProfibit == 0 )
        {
            TakingProfibitTextBox.Text = "";
        }

        ulong cuttingLoss = 0;

        if ( CuttingLossTextBox.Text != string.Empty && !ulong.TryParse( CuttingLossTextBox.Text, NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out cuttingLoss ) && !ignoreValidationCheck )
        {
            CuttingLossTextBox.SelectionStart = 0;
            CuttingLossTextBox.SelectionLength = CuttingLossTextBox.Text.Length;
            CuttingLossTextBox.Focus();
            return false;
        }

        if ( !ignoreValidationCheck && cuttingLoss == 0 )
        {
            CuttingLossTextBox.Text = "";
        }

        RuleType ruleType = NameValueComboItem<RuleType>.GetSelectedItemTag( RuleTypeComboBox );

        if ( !ignoreValidationCheck && ruleType == RuleType.None )
        {
            RuleTypeComboBox.IsDropDownOpen = true;
            return false;
        }

        MoneyType moneyType = NameValueComboItem<MoneyType>.GetSelectedItemTag( MoneyTypeComboBox );

        if ( !ignoreValidationCheck && moneyType == MoneyType.None )
        {
            MoneyTypeComboBox.IsDropDownOpen = true;
            return false;
        }

        string? moneyFile = ( string ) MoneyFileComboBox.SelectedItem;

        if ( !ignoreValidationCheck )
        {
            if ( moneyFile == null || moneyFile == String.Empty )
            {
                MoneyFileComboBox.IsDropDownOpen = true;
                return false;
            }
        }

        bool result = OnPatternUIToRule( ruleType, ignoreValidationCheck );

        if ( !result && !ignoreValidationCheck ) return false;

        var mainConfig = AppConfig.Instance.MainConfig;
        mainConfig.IsMultiplayMode = MultiplayModeSwitch.IsChecked == true;
        mainConfig.AutoTableChange = TableChangeSwitch.IsChecked == true;

        AppConfig.Instance.GameSite.Url = UrlComboBox.Text;
        mainConfig.RuleType = ruleType;
        mainConfig.MoneyType = moneyType;
        mainConfig.MoneyFile = moneyFile;
        mainConfig.IsReal = RealBetSwitch.IsChecked == true;
        mainConfig.StopEarnMoney = takingProfibit;
        mainConfig.StopLossMoney = cuttingLoss;
        if ( BetPercentComboBox.SelectedValue != null )
            mainConfig.Percent = uint.Parse( Regex.Match( ( string ) BetPercentComboBox.SelectedValue, "(\\d+)%" ).Groups[ 1 ].Value );
        return true;
    }

    private void RealBetSwitchLabel_MouseUp( object sender, MouseButtonEventArgs e ) => RealBetSwitch.IsChecked = !RealBetSwitch.IsChecked;

    private void ReverseBetSwitchLabel_MouseUp( object sender, MouseButtonEventArgs e ) => ReverseBetSwitch.IsChecked = !ReverseBetSwitch.IsChecked;

    private void BetEnableSwitchLabel_MouseUp( object sender, MouseButtonEventArgs e ) => BetEnableSwitch.IsChecked = !BetEnableSwitch.IsChecked;

    private void RuleTypeComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
        RuleType ruleType = NameValueComboItem<RuleType>.GetSelectedItemTag( RuleTypeComboBox );

        BindRuleControl( ruleType );
    }

    private void SaveButton_Click( object sender, RoutedEventArgs e )
    {
        GetUIData();
        AppConfig.Instance?.Save( "" );
    }

    private void ExitButton_Click( object sender, RoutedEventArgs e )
    {
        GetUIData( true );
        AppConfig.Instance?.Save( "" );
        Close();
    }

    private void ReverseBetSwitch_Unchecked( object sender, RoutedEventArgs e )
    {
        ReverseBetSwitchLabel.Content = Localization.Translate( ReverseBetSwitch.IsChecked == true ? "REVERSE_BETTING" : "POSITIVE_BETTING" );

        var mainConfig = AppConfig.Instance.MainConfig;
        mainConfig.ReverseBetting = ReverseBetSwitch.IsChecked == true;
    }

    private void BetPercentComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
        if ( BetPercentComboBox.SelectedValue == null ) return;

        var mainConfig = AppConfig.Instance.MainConfig;
        mainConfig.Percent = uint.Parse( Regex.Match( ( string ) BetPercentComboBox.SelectedValue, "(\\d+)%" ).Groups[ 1 ].Value );
    }

    private void TableChangeSwitch_Unchecked( object sender, RoutedEventArgs e )
    {
        var mainConfig = AppConfig.Instance.MainConfig;
        mainConfig.AutoTableChange = TableChangeSwitch.IsChecked == true;
        AutoBetController.Instance().SetAutoTableChange( TableChangeSwitch.IsChecked == true );
    }

    private void MultiplayModeSwitch_Unchecked( object sender, RoutedEventArgs e )
    {
        AppConfig.Instance.MainConfig.IsMultiplayMode = MultiplayModeSwitch.IsChecked == true;
        AutoBetController.Instance().SetMultiplayMode( AppConfig.Instance.MainConfig.IsMultiplayMode );

        TableChangeSwitch.IsEnabled = !AutoBetController.Instance().IsMultiplayMode();
    }

    private void StepUpButton_Click( object sender, RoutedEventArgs e )
    {
        AutoBetController.Instance().GetProgression().DecrementLevel();
        UpdateMoneyBettingResult();
    }

    private void StepDownButton_Click( object sender, RoutedEventArgs e )
    {
        AutoBetController.Instance().GetProgression().IncrementLevel( AutoBetController.Instance().CurrentMoneyTable );
        UpdateMoneyBettingResult();
    }

    private void StepLeftButton_Click( object sender, RoutedEventArgs e )
    {
        AutoBetController.Instance().GetProgression().DecrementUnit();
        UpdateMoneyBettingResult();
    }

    private void StepRightButton_Click( object sender, RoutedEventArgs e )
    {
        AutoBetController.Instance().GetProgression().TryAdvanceUnit( ( MoneyType ) ( AppConfig.Instance?.MainConfig.MoneyType ?? default ), ( AutoBetController.Instance().CurrentMoneyTable ) );
        UpdateMoneyBettingResult();
    }

    private void LoadMoneyFile()
    {
        MoneyFileComboBox.Items.Clear();

        foreach ( var item in MoneySet.Names )
        {
            MoneyFileComboBox.Items.Add( item );
        }
    }

    private void LanguageComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
        if ( !LanguageComboBox.IsEnabled || LanguageComboBox.SelectedItem == null ) return;

        ComboBoxItem? selectedItem = ( ComboBoxItem ) LanguageComboBox.SelectedItem;
        Localization.TrySetLanguage( ( Localization.Language ) Enum.Parse( typeof( Localization.Language ), selectedItem?.Tag.ToString() ?? "" ) );
    }

    private void MoneyFileEditButton_Click( object sender, RoutedEventArgs e )
    {
        string selectedFile = "";

        if ( MoneyFileComboBox.SelectedIndex >= 0 )
        {
            selectedFile = ( string ) MoneyFileComboBox.Items[ MoneyFileComboBox.SelectedIndex ];
        }

        bool result = MoneyWindow.EditMoneyFile( ref selectedFile, this );

        LoadMoneyFile();

        if ( result == false ) return;

        if ( MoneyFileComboBox.Items.OfType<string>().FirstOrDefault( x => x == selectedFile ) == null )
        {
            MoneyFileComboBox.Items.Add( selectedFile );
        }

        if ( ( string ) MoneyFileComboBox.SelectedItem == selectedFile )
        {
            ChangeMoneyFile( selectedFile );
        }
        else
        {
            MoneyFileComboBox.SelectedItem = selectedFile;
        }
    }

    private void MoneyFileComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
        ChangeMoneyFile( ( string ) MoneyFileComboBox.SelectedItem );
    }

    private void ChangeMoneyFile( string fileName )
    {
        CurrentMoneySetCollection.Clear();
        // The rows are new, so the current step is marked on them again.
        currentMoneyRow = -1;

        if ( fileName == null ) return;
        MoneySet? manageMoney = MoneySet.Load( fileName );

        if ( manageMoney == null ) return;

        for ( int rowIndex = 0; rowIndex < manageMoney.RowCount && rowIndex < 50; rowIndex++ )
        {
            var item = new MainMoneyViewItem()
            {
                Step = rowIndex + 1
            };

            for ( int colIndex = 0; colIndex < 3; colIndex++ )
            {
                item.MoneyList[ colIndex ] = manageMoney.GetValue( rowIndex, colIndex );
                if ( item.MoneyList[ colIndex ] == ulong.MaxValue )
                {
                    item.MoneyList[ colIndex ] = 0;
                }
            }

            CurrentMoneySetCollection.Add( item );
        }
        UpdateMoneyBettingResult();
    }

    private async void StartButton_Click( object sender, RoutedEventArgs e )
    {
        if ( !GetUIData() ) return;
        if ( AutoBetController.Instance().Running ) return;

        if ( dispatcherTimer == null )
        {
            dispatcherTimer = new DispatcherTimer();

            dispatcherTimer.Interval = new TimeSpan( 0, 0, 1 );
            dispatcherTimer.Tick += new EventHandler( dispatcherTimer_Tick );
        }
        dispatcherTimer.Start();

        ChromeMagnager.siteUrl = AppConfig.Instance.GameSite.Url;
        await Task.Run( async () =>
        {
            ChromeMagnager.ClearTab();
            ChromeMagnager.KillProcess();
            await Task.Delay( 1000 );
            ChromeMagnager.CrhomeExcute();

        } );
        await AutoBetController.Instance().StartAsync();
    }

    private void dispatcherTimer_Tick( object? sender, EventArgs e )
    {
        TimeSpan span = AutoBetController.Instance()?.GetSessionDuration() ?? TimeSpan.Zero;
        ElapsedTimeTextBox.Text = span.ToString( @"hh\:mm\:ss" );
    }

    private void StopButton_Click( object sender, RoutedEventArgs e )
    {
        AutoBetController.Instance().RequestStop();
        BetEnableSwitch.IsChecked = false;
    }

    private void ResetButton_Click( object sender, RoutedEventArgs e )
    {
        if ( AppConfig.Instance?.MainConfig?.BettingEnable is false )
        {
            AutoBetController.Instance().ResetStatistics();
        }
        UpdateMoneyBettingResult();
        UpdateMoneyRuleResult();
    }

    private void UpdateMoneyBettingResult()
    {
        Action<int, int, bool> change = ( row, col, state ) =>
                {
                    if ( row < 0 || row >= CurrentMoneySetCollection.Count ) return;
                    if ( col < 0 || col >= 3 ) return;

                    CurrentMoneySetCollection[ row ].CurrentMoneyIndex = state ? col : -1;
                };

        var progression = AutoBetController.Instance().GetProgression();

        if ( currentMoneyRow == progression.GetLevel() && currentMoneyColumn == progression.GetUnit() )
        {
            return;
        }

        change( currentMoneyRow, currentMoneyColumn, false );
        change( progression.GetLevel(), progression.GetUnit(), true );

        currentMoneyRow = progression.GetLevel();
        currentMoneyColumn = progression.GetUnit();
    }

    private void UpdateMoneyRuleResult( int rowIndex = -1 )
    {
        Action<int> update = ( r ) =>
        {
            if ( r < 0 || r >= CurrentMoneySetCollection.Count ) return;

            var stepProfibit = AutoBetController.Instance().GetProgression().GetOutcome( r );

            if ( stepProfibit == null ) return;

            CurrentMoneySetCollection[ r ].Wins = stepProfibit.Item1;
            CurrentMoneySetCollection[ r ].Losses = stepProfibit.Item2;
        };

        if ( rowIndex >= 0 )
        {
            update( rowIndex );
        }
        else
        {
            for ( int i = 0; i < CurrentMoneySetCollection.Count; i++ )
            {
                update( i );
            }
        }
    }

    private void HelpButton_Click( object sender, RoutedEventArgs e )
    {
        try
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo( "AutoPlex10 User Manual.pdf" )
            {
                UseShellExecute = true
            };
            process.Start();
        }
        catch ( Exception )
        {
            return;
        }
    }


    private void TableChangeSwitchLabel_MouseUp( object sender, MouseButtonEventArgs e ) => TableChangeSwitch.IsChecked = !TableChangeSwitch.IsChecked;

    private void MultiplayModeSwitchLabel_MouseUp( object sender, MouseButtonEventArgs e ) => MultiplayModeSwitch.IsChecked = !MultiplayModeSwitch.IsChecked;

    private bool OnPatternUIToRule( RuleType ruleType, bool ignoreValidationCheck = false )
    {
        MainConfig? mainConfig = AppConfig.Instance?.MainConfig;

        if ( mainConfig == null ) return false;

        switch ( ruleType )
        {
            case RuleType.Pattern:
                if ( !PatternControl.ValidateData( ignoreValidationCheck ) ) return false;
                mainConfig.PatternRule = PatternControl.Rule;
                break;

            case RuleType.Impulse:
                if ( !ImpulseControl.ValidateData( ignoreValidationCheck ) ) return false;
                mainConfig.ImpulseRule = ImpulseControl.Rule;
                break;

            case RuleType.VerticalSheet:
                if ( !VerticalSheetControl.ValidateData( ignoreValidationCheck ) ) return false;
                mainConfig.VerticalSheetRule = VerticalSheetControl.Rule;
                break;

            case RuleType.StepPattern:
                if ( !StepPatternControl.ValidateData( ignoreValidationCheck ) ) return false;
                mainConfig.StepPatternRule = StepPatternControl.Rule;
                break;

            case RuleType.TiePairCombination:
                if ( !TiePairControl.ValidateData( ignoreValidationCheck ) ) return false;
                mainConfig.TiePairRule = TiePairControl.Rule;
                break;

            case RuleType.PatternProbability:
                if ( !PatternProbabilityControl.ValidateData( ignoreValidationCheck ) ) return false;
                mainConfig.PatternProbabilityRule = PatternProbabilityControl.Rule;
                break;

            case RuleType.DoublePatternProbability:
                if ( !DoubleProbabilityControl.ValidateData( ignoreValidationCheck ) ) return false;
                if ( DoubleProbabilityControl.Rule is PatternProbabilityRule rule )
                {
                    mainConfig.DoublePatternProbabilityRule = new DoublePatternProbabilityRule()
                    {
                        RandomTarget = rule.RandomTarget,
                        MinPercent = rule.MinPercent
                    };
                }
                break;
            case RuleType.SheetProbability:
                if ( !SheetProbabilityControl.ValidateData( ignoreValidationCheck ) ) return false;
                mainConfig.SheetProbabilityRule = SheetProbabilityControl.Rule;
                break;
            default:
                break;
        }

        return true;
    }

    private void RealBetSwitch_Unchecked( object sender, RoutedEventArgs e )
    {
        RealBetSwitchLabel.Content = Localization.Translate( RealBetSwitch.IsChecked == true ? "REAL_BETTING" : "VIRTUAL_BETTING" );
        var mainConfig = AppConfig.Instance?.MainConfig;

        if ( mainConfig != null )
        {
            mainConfig.IsReal = RealBetSwitch.IsChecked == true;
        }
    }

    private void BetEnableSwitch_Unchecked( object sender, RoutedEventArgs e )
    {
        bool condtion = BetEnableSwitch.IsChecked == true;

        if ( condtion && !GetUIData() )
        {
            BetEnableSwitch.IsChecked = false;
            return;
        }

        BetEnableSwitchLabel.Content = Localization.Translate( BetEnableSwitch.IsChecked == true ? "BETTING_RUNNING" : "BETTING_PAUSED" );
        var mainConfig = AppConfig.Instance?.MainConfig;

        if ( mainConfig != null )
        {
            mainConfig.BettingEnable = condtion;

            SaveButton.IsEnabled = !condtion;
            ResetButton.IsEnabled = !condtion;
            RealBetSwitch.IsEnabled = !condtion && AppClient.Instance.VirtualModeAllowed;
            TakingProfibitTextBox.IsEnabled = !condtion;
            CuttingLossTextBox.IsEnabled = !condtion;
            RuleTypeComboBox.IsEnabled = !condtion;
            MoneyTypeComboBox.IsEnabled = !condtion;
            MoneyFileComboBox.IsEnabled = !condtion;
            MoneyFileEditButton.IsEnabled = !condtion;

            PatternControl.EnableEdit( !condtion );
            ImpulseControl.EnableEdit( !condtion );
            VerticalSheetControl.EnableEdit( !condtion );
            StepPatternControl.EnableEdit( !condtion );
            TiePairControl.EnableEdit( !condtion );
            PatternProbabilityControl.EnableEdit( !condtion );
            DoubleProbabilityControl.EnableEdit( !condtion );
            SheetProbabilityControl.EnableEdit( !condtion );

            AutoBetController.Instance().SetBettingEnabled( mainConfig.BettingEnable );
        }
        if ( AutoBetController.Instance().Running )
            UpdateState( TableEvent.BettingStopped );
    }

    private void AppMainWindow_Closed( object sender, EventArgs e )
    {
        ChromeMagnager.KillProcess();

        GetUIData( true );
        AppConfig.Instance?.Save( "" );
        Application.Current.Shutdown();
    }
}
