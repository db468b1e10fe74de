namespace Obdenix
{

	public partial class Resources_en_US
	{
		/// <summary>
		///   Looks up a localized string similar to Enter password.
		/// </summary>
		public static string GlobalConnectionsAskPasswordDialog_EnterPassword
		{
			// Each getter reads the resource on every access and caches nothing here, so a change
			// to the resource set or the culture shows up on the next read.
			get
			{
				// The key must match the resource name exactly, and the lookup is case-sensitive
				// by default. If no resource has this name in the chosen culture or any fallback
				// culture, ResourceManager.GetString returns null rather than throwing.
				return ResourceManager.GetString("GlobalConnectionsAskPasswordDialog_EnterPassword", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The password is not valid. The personal and hub connections could not be decrypted..
		/// </summary>
		public static string GlobalConnectionsAskPasswordDialog_PasswordWasWrong_CouldNotDecryptPersonalAndHubConnections_
		{
			get
			{
				// The key matches the property name letter for letter, including the trailing
				// underscore. Renaming one without the other makes the lookup return null.
				return ResourceManager.GetString("GlobalConnectionsAskPasswordDialog_PasswordWasWrong_CouldNotDecryptPersonalAndHubConnections_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Create new Password.
		/// </summary>
		public static string GlobalConnectionsChangePasswordDialog_CreateNewPassword
		{
			get
			{
				return ResourceManager.GetString("GlobalConnectionsChangePasswordDialog_CreateNewPassword", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Please enter a password to secure your personal and hub connection data. Leave the new password empty to remove the secured list..
		/// </summary>
		public static string GlobalConnectionsChangePasswordDialog_PleaseEnterAPasswordToSecureYourPersonalAndHubConnectionDeta
		{
			get
			{
				// The key is cut short in the same place as the property name ("Deta"), so the
				// shortened form is the real resource name and must not be completed.
				return ResourceManager.GetString("GlobalConnectionsChangePasswordDialog_PleaseEnterAPasswordToSecureYourPersonalAndHubConnectionDeta", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The entered password is not correct..
		/// </summary>
		public static string GlobalConnectionsChangePasswordDialog_TheEnteredPasswordIsNotCorrect_
		{
			get
			{
				return ResourceManager.GetString("GlobalConnectionsChangePasswordDialog_TheEnteredPasswordIsNotCorrect_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The new password must not be empty..
		/// </summary>
		public static string GlobalConnectionsChangePasswordDialog_TheNewPasswordMustNotBeEmpty_
		{
			get
			{
				return ResourceManager.GetString("GlobalConnectionsChangePasswordDialog_TheNewPasswordMustNotBeEmpty_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Document.
		/// </summary>
		public static string GoogleDocsInfo_Data_Document
		{
			get
			{
				return ResourceManager.GetString("GoogleDocsInfo_Data_Document", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Details of the Google file.
		/// </summary>
		public static string GoogleDocsInfo_DetailsOfTheGoogleFile
		{
			get
			{
				return ResourceManager.GetString("GoogleDocsInfo_DetailsOfTheGoogleFile", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Authorized.
		/// </summary>
		public static string GoogleDocsModelDialog_Authorized
		{
			get
			{
				return ResourceManager.GetString("GoogleDocsModelDialog_Authorized", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Choose a valid file..
		/// </summary>
		public static string GoogleDocsModelDialog_ChooseAValidFile
		{
			get
			{
				return ResourceManager.GetString("GoogleDocsModelDialog_ChooseAValidFile", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The file type.
		/// </summary>
		public static string GoogleDocsModelDialog_FileType
		{
			get
			{
				return ResourceManager.GetString("GoogleDocsModelDialog_FileType", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to &quot;Unable to handle mimeType &apos;{0}&apos;. The mimeType must be a document, spreadsheet or presentation.&quot;.
		/// </summary>
		public static string GoogleDocsModelDialog_UnableToHandleMimeType_0_MustBeADocument_SpreadsheetOrPresen
		{
			get
			{
				// This text is a composite format string with one argument, {0}, for the mime
				// type. The stored text also keeps literal double quotes around the message.
				return ResourceManager.GetString("GoogleDocsModelDialog_UnableToHandleMimeType_0_MustBeADocument_SpreadsheetOrPresen", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Google Authentication.
		/// </summary>
		public static string GoogleOAuthDialog_GoogleAuthentication
		{
			get
			{
				return ResourceManager.GetString("GoogleOAuthDialog_GoogleAuthentication", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Please follow the instructions in the browser for Google authentication..
		/// </summary>
		public static string GoogleOAuthDialog_PleaseFollowTheInstructionsInTheBrowserForGoogleAuthenticati
		{
			get
			{
				return ResourceManager.GetString("GoogleOAuthDialog_PleaseFollowTheInstructionsInTheBrowserForGoogleAuthenticati", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Click here to add a new row.
		/// </summary>
		public static string Grid_ClickHereToAddANewRow
		{
			get
			{
				return ResourceManager.GetString("Grid_ClickHereToAddANewRow", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Dragging {0} rows.
		/// </summary>
		public static string Grid_DraggingRowsCount_
		{
			// Callers format this text with one argument. For example, string.Format(text, 3)
			// gives "Dragging 3 rows".
			get
			{
				return ResourceManager.GetString("Grid_DraggingRowsCount_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Drop Status: {0}.
		/// </summary>
		public static string Grid_DropStatus_
		{
			get
			{
				// {0} is filled with the drop status by the caller. A format call with no
				// arguments throws FormatException.
				return ResourceManager.GetString("Grid_DropStatus_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Check for the latest version to have the newest features.
		/// </summary>
		public static string GuideListControl_CheckForTheLatestVersionToHaveTheNewestFeatures
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_CheckForTheLatestVersionToHaveTheNewestFeatures", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Connect your Obdenix Box with the Obdenix Designer.
		/// </summary>
		public static string GuideListControl_ConnectYourObdenixBoxWithTheObdenixDesigner
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_ConnectYourObdenixBoxWithTheObdenixDesigner", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Get inspired about the Obdenix possibilities in our template portal.
		/// </summary>
		public static string GuideListControl_GetInspiredAboutTheObdenixPossibilitiesInOurTemplatePortal
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_GetInspiredAboutTheObdenixPossibilitiesInOurTemplatePortal", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Getting Started.
		/// </summary>
		public static string GuideListControl_GettingStarted
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_GettingStarted", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Guide.
		/// </summary>
		public static string GuideListControl_Guide
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_Guide", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up the localized address of the getting started page.
		/// </summary>
		public static string GuideListControl_Https_obdenix_rocks_designer_get_started
		{
			get
			{
				// This entry holds a page address rather than prose, so each culture can point to
				// its own page. Callers should treat the result as a link target.
				return ResourceManager.GetString("GuideListControl_Https_obdenix_rocks_designer_get_started", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Learn how to use Obdenix from scratch.
		/// </summary>
		public static string GuideListControl_LearnHowToUseObdenixFromScratch
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_LearnHowToUseObdenixFromScratch", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to See the complete documentation.
		/// </summary>
		public static string GuideListControl_SeeTheCompleteDocumentation
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_SeeTheCompleteDocumentation", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Update.
		/// </summary>
		public static string GuideListControl_Update
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_Update", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to View some interesting videos within our YouTube channel.
		/// </summary>
		public static string GuideListControl_ViewSomeInterestingVideosWithinOurYouTubeChannel
		{
			get
			{
				return ResourceManager.GetString("GuideListControl_ViewSomeInterestingVideosWithinOurYouTubeChannel", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to You need additional help? 
		/// 
		///Get in touch with us..
		/// </summary>
		public static string GuideListControl_YouNeedAdditionalHelp_GetInTouchWithUs
		{
			get
			{
				// The stored text contains line breaks between the question and the request.
				// Single-line controls will show them as they are or cut the text short.
				return ResourceManager.GetString("GuideListControl_YouNeedAdditionalHelp_GetInTouchWithUs", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Define a name for the saved component. e.g. Teams connection.
		/// </summary>
		public static string HandleSaveBlockDialog_DefineBlockName_
		{
			get
			{
				return ResourceManager.GetString("HandleSaveBlockDialog_DefineBlockName_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Save Component.
		/// </summary>
		public static string HandleSaveBlockDialog_SaveBlock
		{
			get
			{
				return ResourceManager.GetString("HandleSaveBlockDialog_SaveBlock", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Change HSV Values.
		/// </summary>
		public static string HSVValueDialog_ChangeHSVValues
		{
			get
			{
				return ResourceManager.GetString("HSVValueDialog_ChangeHSVValues", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to New HSV Saturation.
		/// </summary>
		public static string HSVValueDialog_NewHSVSaturation
		{
			get
			{
				return ResourceManager.GetString("HSVValueDialog_NewHSVSaturation", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to New HSV Value.
		/// </summary>
		public static string HSVValueDialog_NewHSVValue
		{
			get
			{
				return ResourceManager.GetString("HSVValueDialog_NewHSVValue", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Set HSV saturation value between 0 and 1.
		/// </summary>
		public static string HSVValueDialog_SetHSVSaturationValueBetween0And1_
		{
			get
			{
				return ResourceManager.GetString("HSVValueDialog_SetHSVSaturationValueBetween0And1_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Set HSV value between 0 and 1.
		/// </summary>
		public static string HSVValueDialog_SetHSVValueBetween0And1_
		{
			get
			{
				return ResourceManager.GetString("HSVValueDialog_SetHSVValueBetween0And1_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Test HUE value.
		/// </summary>
		public static string HSVValueDialog_TestHUEValue
		{
			get
			{
				return ResourceManager.GetString("HSVValueDialog_TestHUEValue", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Wrong number of arguments to {0}.
		/// </summary>
		public static string HttpModule_WrongNumberOfArgumentsTo_0_
		{
			get
			{
				// {0} is the name the argument count is checked against. The caller supplies it
				// when formatting.
				return ResourceManager.GetString("HttpModule_WrongNumberOfArgumentsTo_0_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Change HUE Value.
		/// </summary>
		public static string HueValueDialog_ChangeHUEValue
		{
			get
			{
				return ResourceManager.GetString("HueValueDialog_ChangeHUEValue", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to New HUE Value.
		/// </summary>
		public static string HueValueDialog_NewHUEValue
		{
			get
			{
				return ResourceManager.GetString("HueValueDialog_NewHUEValue", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Set HUE value between 0 and 360.
		/// </summary>
		public static string HueValueDialog_SetHUEValueBetween0And360_
		{
			get
			{
				return ResourceManager.GetString("HueValueDialog_SetHUEValueBetween0And360_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Default / Main Icon.
		/// </summary>
		public static string IconViewInfo_DefaultOrMainIcon
		{
			get
			{
				return ResourceManager.GetString("IconViewInfo_DefaultOrMainIcon", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Icon must be defined..
		/// </summary>
		public static string IconViewInfo_IconMustBeDefined
		{
			get
			{
				return ResourceManager.GetString("IconViewInfo_IconMustBeDefined", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A refresh time of 3 seconds or less seems to be too short. You can change it in the &apos;Refresh Timer&apos; tab..
		/// </summary>
		public static string Imagelnfo_RefreshTime
		{
			get
			{
				// The property and key are spelled "Imagelnfo" with a lowercase l. The lookup only
				// works while both keep that exact spelling.
				return ResourceManager.GetString("Imagelnfo_RefreshTime", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The source property must be defined for image..
		/// </summary>
		public static string Imagelnfo_SourcePropertyMustBeDefinedForImage_
		{
			get
			{
				return ResourceManager.GetString("Imagelnfo_SourcePropertyMustBeDefinedForImage_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Image Viewer.
		/// </summary>
		public static string ImageViewerDialog_ImageViewer
		{
			get
			{
				return ResourceManager.GetString("ImageViewerDialog_ImageViewer", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A purpose must be selected..
		/// </summary>
		public static string ImportX509CertificateDialog_APurposeMustBeSelected_
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_APurposeMustBeSelected_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A storage location must be selected..
		/// </summary>
		public static string ImportX509CertificateDialog_AStorageLocationMustBeSelected_
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_AStorageLocationMustBeSelected_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Certificates areas.
		/// </summary>
		public static string ImportX509CertificateDialog_CertificateStore
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_CertificateStore", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to File path.
		/// </summary>
		public static string ImportX509CertificateDialog_FilePath
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_FilePath", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to For which data source or destination should the certificate be used?.
		/// </summary>
		public static string ImportX509CertificateDialog_ForWhichDataSourceOrDestinationShouldTheCertificateBeUsed_
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_ForWhichDataSourceOrDestinationShouldTheCertificateBeUsed_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Import certificate.
		/// </summary>
		public static string ImportX509CertificateDialog_ImportCertificate
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_ImportCertificate", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Intended use.
		/// </summary>
		public static string ImportX509CertificateDialog_IntendedUse
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_IntendedUse", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to No certificate could be found under the specified path..
		/// </summary>
		public static string ImportX509CertificateDialog_NoCertificateCouldBeFoundUnderTheSpecifiedPath_
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_NoCertificateCouldBeFoundUnderTheSpecifiedPath_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to No certificate could be imported. Please check the path and password..
		/// </summary>
		public static string ImportX509CertificateDialog_NoCertificateCouldBeImported_PleaseCheckThePathAndPassword_
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_NoCertificateCouldBeImported_PleaseCheckThePathAndPassword_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Open client certificate file.
		/// </summary>
		public static string ImportX509CertificateDialog_OpenClientCertificateFile
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_OpenClientCertificateFile", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Password not valid. Do you want to enter the password again?.
		/// </summary>
		public static string ImportX509CertificateDialog_PasswordNotValid_DoYouWantToEnterThePasswordAgain_
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_PasswordNotValid_DoYouWantToEnterThePasswordAgain_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The memory into which the certificate will be imported. Must match the certificate&apos;s area of application..
		/// </summary>
		public static string ImportX509CertificateDialog_TheMemoryIntoWhichTheCertificateWillBeImported_MustMatchTheC
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_TheMemoryIntoWhichTheCertificateWillBeImported_MustMatchTheC", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The path under which the certificate to be imported is stored..
		/// </summary>
		public static string ImportX509CertificateDialog_ThePathUnderWhichTheCertificateToBeImportedIsStored_
		{
			get
			{
				return ResourceManager.GetString("ImportX509CertificateDialog_ThePathUnderWhichTheCertificateToBeImportedIsStored_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Internal error. Clone method not implemented for Info data type {0}. Please contact support..
		/// </summary>
		public static string InfoObject_InternalError_CloneMethodNotImplementedForInfoDataType_0_Ple
		{
			get
			{
				// {0} is the Info data type name, supplied by the caller when formatting.
				return ResourceManager.GetString("InfoObject_InternalError_CloneMethodNotImplementedForInfoDataType_0_Ple", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unable to process Device API result..
		/// </summary>
		public static string JsonHelper_UnableToProcessDeviceAPIResult_
		{
			get
			{
				return ResourceManager.GetString("JsonHelper_UnableToProcessDeviceAPIResult_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unable to cast {0} to data type {1}..
		/// </summary>
		public static string JsonListElementInfoHelper_UnableToCast_0_ToDataType_1_
		{
			get
			{
				// This text takes two arguments in order, {0} for the value and {1} for the target
				// data type. Swapping them makes the message misleading but does not throw.
				return ResourceManager.GetString("JsonListElementInfoHelper_UnableToCast_0_ToDataType_1_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Copy Link.
		/// </summary>
		public static string LinkDialog_CopyLink
		{
			get
			{
				return ResourceManager.GetString("LinkDialog_CopyLink", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to At least one column must be defined for list..
		/// </summary>
		public static string ListElementInfo_AtLeastOneColumnMustBeDefinedForList_
		{
			get
			{
				return ResourceManager.GetString("ListElementInfo_AtLeastOneColumnMustBeDefinedForList_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Cell gap.
		/// </summary>
		public static string ListView2Info_CellGap
		{
			get
			{
				return ResourceManager.GetString("ListView2Info_CellGap", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to At least one tile must be defined in a live tile box..
		/// </summary>
		public static string LiveTileBoxInfo_AtLeastOneTileMustBeDefinedInALiveTileBox_
		{
			get
			{
				return ResourceManager.GetString("LiveTileBoxInfo_AtLeastOneTileMustBeDefinedInALiveTileBox_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Tiles.
		/// </summary>
		public static string LiveTileBoxInfo_Data_Tiles
		{
			get
			{
				return ResourceManager.GetString("LiveTileBoxInfo_Data_Tiles", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The duration of displaying each tile seems to be quite high..
		/// </summary>
		public static string LiveTileBoxInfo_LiveTileBoxDurationIsVeryHigh_
		{
			get
			{
				return ResourceManager.GetString("LiveTileBoxInfo_LiveTileBoxDurationIsVeryHigh_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The duration of displaying each tile must be at least 1000 milliseconds (1 second)..
		/// </summary>
		public static string LiveTileBoxInfo_LiveTileBoxDurationMustBeAtLeast1000Milliseconds_
		{
			get
			{
				return ResourceManager.GetString("LiveTileBoxInfo_LiveTileBoxDurationMustBeAtLeast1000Milliseconds_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Duration of displaying each tile must not be a negative value..
		/// </summary>
		public static string LiveTileBoxInfo_LiveTileBoxDurationMustNotBeANegativeValue_
		{
			get
			{
				return ResourceManager.GetString("LiveTileBoxInfo_LiveTileBoxDurationMustNotBeANegativeValue_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Current Tile.
		/// </summary>
		public static string LiveTileBoxMock_CurrentTile
		{
			get
			{
				return ResourceManager.GetString("LiveTileBoxMock_CurrentTile", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Duration.
		/// </summary>
		public static string LiveTileBoxMock_Duration
		{
			get
			{
				return ResourceManager.GetString("LiveTileBoxMock_Duration", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Show tile. Index: {0}.
		/// </summary>
		public static string LiveTileBoxMock_ShowTile_index_
		{
			get
			{
				// {0} takes the tile index, while the sibling entry below takes the title. The two
				// keys differ only in their suffix, so callers must pick the one that matches what
				// they pass.
				return ResourceManager.GetString("LiveTileBoxMock_ShowTile_index_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Show tile. Title: {0}.
		/// </summary>
		public static string LiveTileBoxMock_ShowTile_title_
		{
			get
			{
				return ResourceManager.GetString("LiveTileBoxMock_ShowTile_title_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The tile background image must have an opacity between 0 and 1..
		/// </summary>
		public static string LiveTileInfo_TileBackgroundImageOpacityMustBeBetween0And1_
		{
			get
			{
				return ResourceManager.GetString("LiveTileInfo_TileBackgroundImageOpacityMustBeBetween0And1_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Height.
		/// </summary>
		public static string LM_Height
		{
			get
			{
				return ResourceManager.GetString("LM_Height", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Is Visible.
		/// </summary>
		public static string LM_IsVisible
		{
			get
			{
				return ResourceManager.GetString("LM_IsVisible", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Left.
		/// </summary>
		public static string LM_Left
		{
			get
			{
				return ResourceManager.GetString("LM_Left", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Top.
		/// </summary>
		public static string LM_Top
		{
			get
			{
				return ResourceManager.GetString("LM_Top", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Width.
		/// </summary>
		public static string LM_Width
		{
			get
			{
				return ResourceManager.GetString("LM_Width", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Log.
		/// </summary>
		public static string LogDialog_Log
		{
			get
			{
				return ResourceManager.GetString("LogDialog_Log", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to FALSE.
		/// </summary>
		public static string LogicBooleanBlock_FALSE
		{
			get
			{
				return ResourceManager.GetString("LogicBooleanBlock_FALSE", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to TRUE.
		/// </summary>
		public static string LogicBooleanBlock_TRUE
		{
			get
			{
				return ResourceManager.GetString("LogicBooleanBlock_TRUE", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to AND.
		/// </summary>
		public static string LogicOperationBlock_And
		{
			get
			{
				return ResourceManager.GetString("LogicOperationBlock_And", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to OR.
		/// </summary>
		public static string LogicOperationBlock_Or
		{
			get
			{
				return ResourceManager.GetString("LogicOperationBlock_Or", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Can&apos;t clear logs from the {0}. Please contact support and provide the following files:
		///{1}
		///.
		/// </summary>
		public static string LogsTabView_Can_tClearLogsFromThe_0_
		{
			get
			{
				// This text takes two arguments. {0} names the log source, and {1} holds the file
				// list, which the stored text places on its own line. The key contains "Can_t",
				// the apostrophe replaced by an underscore, and must stay that way.
				return ResourceManager.GetString("LogsTabView_Can_tClearLogsFromThe_0_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Can&apos;t load logs from {0}. Please contact support and provide the following files:
		///{1}
		///.
		/// </summary>
		public static string LogsTabView_CanNotLoadLogsFrom_0_
		{
			get
			{
				// This text also takes two arguments, {0} for the source and {1} for the file
				// list. It uses the same layout as the clear-logs message above.
				return ResourceManager.GetString("LogsTabView_CanNotLoadLogsFrom_0_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Clearing log data....
		/// </summary>
		public static string LogsTabView_ClearingLogData_
		{
			get
			{
				return ResourceManager.GetString("LogsTabView_ClearingLogData_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Time Stamp.
		/// </summary>
		public static string LogsTabView_TimeStamp
		{
			get
			{
				return ResourceManager.GetString("LogsTabView_TimeStamp", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A script must be defined for Lua script list..
		/// </summary>
		public static string LuaScriptListElementInfo_ScriptMustBeDefinedForLuaScriptList_
		{
			get
			{
				return ResourceManager.GetString("LuaScriptListElementInfo_ScriptMustBeDefinedForLuaScriptList_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A server must be defined for mail list..
		/// </summary>
		public static string MailConnectionInfo_ServerMustBeDefinedForMailList_
		{
			get
			{
				return ResourceManager.GetString("MailConnectionInfo_ServerMustBeDefinedForMailList_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to An username and a password must be defined for mail list..
		/// </summary>
		public static string MailConnectionInfo_UsernameAndPasswordMustBeDefinedForMailList_
		{
			get
			{
				return ResourceManager.GetString("MailConnectionInfo_UsernameAndPasswordMustBeDefinedForMailList_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A folder must be defined for mail list..
		/// </summary>
		public static string MailListElementInfo_FolderMustBeDefinedForMailList_
		{
			get
			{
				return ResourceManager.GetString("MailListElementInfo_FolderMustBeDefinedForMailList_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Body is deactivated..
		/// </summary>
		public static string MailListElementInfoHelper_BodyIsDeactivated_
		{
			get
			{
				return ResourceManager.GetString("MailListElementInfoHelper_BodyIsDeactivated_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to The body is only loaded in the runtime..
		/// </summary>
		public static string MailListElementInfoHelper_TheBodyIsOnlyLoadedInTheRuntime_
		{
			get
			{
				return ResourceManager.GetString("MailListElementInfoHelper_TheBodyIsOnlyLoadedInTheRuntime_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unable to read and process mail data..
		/// </summary>
		public static string MailListElementInfoHelper_UnableToReadAndProcessMailData_
		{
			get
			{
				return ResourceManager.GetString("MailListElementInfoHelper_UnableToReadAndProcessMailData_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to About.
		/// </summary>
		public static string MainWindow_About
		{
			get
			{
				return ResourceManager.GetString("MainWindow_About", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Add a script via the Scripts folder and manage them in the Script Editor. After linking any of the Dataflow elements to a script, the script will be executed either when a new data is received or when the &apos;Queue&apos; button is clicked..
		/// </summary>
		public static string MainWindow_AddAScriptViaTheScriptsFolderAndManageThemInTheScriptEditorA
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AddAScriptViaTheScriptsFolderAndManageThemInTheScriptEditorA", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Add cloud resource.
		/// </summary>
		public static string MainWindow_AddCloudResource
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AddCloudResource", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Add data source.
		/// </summary>
		public static string MainWindow_AddDataSource
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AddDataSource", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Add folder.
		/// </summary>
		public static string MainWindow_AddFolder
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AddFolder", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Adjusting screens and controls to fit new screen resolution....
		/// </summary>
		public static string MainWindow_AdjustingScreensAndControlsToFitNewScreenResolution_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AdjustingScreensAndControlsToFitNewScreenResolution_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A file with the name {0} already exists..
		/// </summary>
		public static string MainWindow_AFileWithTheName_0_AlreadyExists_
		{
			get
			{
				// {0} is the file name. The caller formats it into the message before showing it.
				return ResourceManager.GetString("MainWindow_AFileWithTheName_0_AlreadyExists_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Align bottom.
		/// </summary>
		public static string MainWindow_AlignBottom
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AlignBottom", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Align center.
		/// </summary>
		public static string MainWindow_AlignCenter
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AlignCenter", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Align left.
		/// </summary>
		public static string MainWindow_AlignLeft
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AlignLeft", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Align middle.
		/// </summary>
		public static string MainWindow_AlignMiddle
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AlignMiddle", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Align right.
		/// </summary>
		public static string MainWindow_AlignRight
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AlignRight", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Align top.
		/// </summary>
		public static string MainWindow_AlignTop
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AlignTop", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A screen title must be defined..
		/// </summary>
		public static string MainWindow_AScreenTitleMustBeDefined_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AScreenTitleMustBeDefined_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to At least one screen must be available..
		/// </summary>
		public static string MainWindow_AtLeastOneScreenMustBeAvailable_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AtLeastOneScreenMustBeAvailable_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Available.
		/// </summary>
		public static string MainWindow_Available
		{
			get
			{
				return ResourceManager.GetString("MainWindow_Available", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Azure Event Hub.
		/// </summary>
		public static string MainWindow_AzureEventHub
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AzureEventHub", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Azure IoT Hub.
		/// </summary>
		public static string MainWindow_AzureIoTHub
		{
			get
			{
				return ResourceManager.GetString("MainWindow_AzureIoTHub", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Center control.
		/// </summary>
		public static string MainWindow_CenterControl
		{
			get
			{
				return ResourceManager.GetString("MainWindow_CenterControl", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Certificates.
		/// </summary>
		public static string MainWindow_Certificates
		{
			get
			{
				return ResourceManager.GetString("MainWindow_Certificates", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Change Obdenix Hub connection.
		/// </summary>
		public static string MainWindow_ChangeObdenixHubConnection
		{
			get
			{
				return ResourceManager.GetString("MainWindow_ChangeObdenixHubConnection", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Clean folder.
		/// </summary>
		public static string MainWindow_CleanFolderWPFRT
		{
			get
			{
				// The key carries the suffix "WPFRT", which the shown text does not. The suffix is
				// part of the resource name and cannot be dropped from the lookup.
				return ResourceManager.GetString("MainWindow_CleanFolderWPFRT", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Control grouping.
		/// </summary>
		public static string MainWindow_ControlGrouping
		{
			get
			{
				return ResourceManager.GetString("MainWindow_ControlGrouping", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Control layout.
		/// </summary>
		public static string MainWindow_ControlLayout
		{
			get
			{
				return ResourceManager.GetString("MainWindow_ControlLayout", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Control locking.
		/// </summary>
		public static string MainWindow_ControlLocking
		{
			get
			{
				return ResourceManager.GetString("MainWindow_ControlLocking", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Copy connection to clipboard.
		/// </summary>
		public static string MainWindow_CopyConnection
		{
			get
			{
				return ResourceManager.GetString("MainWindow_CopyConnection", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Could not open the folder..
		/// </summary>
		public static string MainWindow_CouldNotOpenTheFolder
		{
			get
			{
				return ResourceManager.GetString("MainWindow_CouldNotOpenTheFolder", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Create new file from scratch.
		/// </summary>
		public static string MainWindow_CreateNewFileFromScratch
		{
			get
			{
				return ResourceManager.GetString("MainWindow_CreateNewFileFromScratch", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Creating and uploading visualization....
		/// </summary>
		public static string MainWindow_CreatingAndUploadingVisualization_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_CreatingAndUploadingVisualization_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to D-Upload.
		/// </summary>
		public static string MainWindow_D_UploadWPFRT
		{
			get
			{
				// This key also ends in "WPFRT" while its text is only "D-Upload". Keep the key
				// exactly as it is.
				return ResourceManager.GetString("MainWindow_D_UploadWPFRT", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Dataflow element cannot be deleted since the element is still bound..
		/// </summary>
		public static string MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Dataflow element cannot be deleted since the element is still bounded to one or more screens and this can&apos;t be changed..
		/// </summary>
		public static string MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded_1
		{
			get
			{
				// The "_1" key is a separate resource with longer wording than the entry without
				// the suffix. The two are not interchangeable.
				return ResourceManager.GetString("MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded_1", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Dataflow element cannot be renamed since the element is still bound..
		/// </summary>
		public static string MainWindow_DataflowElementCannotBeRenamed_SinceTheElementIsStillBounded
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DataflowElementCannotBeRenamed_SinceTheElementIsStillBounded", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Dataflow element cannot be renamed since the element is still bounded to one or more screens..
		/// </summary>
		public static string MainWindow_DataflowElementCannotBeRenamed_SinceTheElementIsStillBounded_1
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DataflowElementCannotBeRenamed_SinceTheElementIsStillBounded_1", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Data folder cannot be deleted since at least one element is still bound..
		/// </summary>
		public static string MainWindow_DataFolderCannotBeDeleted_SinceAtLeastOneElementIsStillBound
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DataFolderCannotBeDeleted_SinceAtLeastOneElementIsStillBound", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Data source cannot be deleted since the element is still bounded to at least one controller..
		/// </summary>
		public static string MainWindow_DataSourceCannotBeDeleted_SinceTheElementIsStillBoundedToAtL
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DataSourceCannotBeDeleted_SinceTheElementIsStillBoundedToAtL", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Data source cannot be deleted since the element is still bounded to at least one controller and this can&apos;t be changed..
		/// </summary>
		public static string MainWindow_DataSourceCannotBeDeleted_SinceTheElementIsStillBoundedToAtL_1
		{
			get
			{
				// Like the other "_1" entries, this resolves to its own text. Callers choose
				// between the two forms by key.
				return ResourceManager.GetString("MainWindow_DataSourceCannotBeDeleted_SinceTheElementIsStillBoundedToAtL_1", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Data source cannot be renamed since the element is still bounded to at least one controller..
		/// </summary>
		public static string MainWindow_DataSourceCannotBeRenamed_SinceTheElementIsStillBoundedToAtL
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DataSourceCannotBeRenamed_SinceTheElementIsStillBoundedToAtL", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Data source cannot be renamed since the element is still bounded to at least one controller. In this case, up-and downgrades cannot be allowed..
		/// </summary>
		public static string MainWindow_DataSourceCannotBeRenamed_SinceTheElementIsStillBoundedToAtL_1
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DataSourceCannotBeRenamed_SinceTheElementIsStillBoundedToAtL_1", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Datasource is not reloadable and the reload can therefore not be enabled or disabled..
		/// </summary>
		public static string MainWindow_DatasourceIsNotReloadableAndtheReloadCanThereforeNotBeEnabledOrDisabled
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DatasourceIsNotReloadableAndtheReloadCanThereforeNotBeEnabledOrDisabled", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to DEBUG MESSAGE.
		/// </summary>
		public static string MainWindow_DEBUGMESSAGE
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DEBUGMESSAGE", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Debug Mode.
		/// </summary>
		public static string MainWindow_DebugMode
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DebugMode", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Deleting extensions....
		/// </summary>
		public static string MainWindow_DeletingExtensions
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DeletingExtensions", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Disable locking.
		/// </summary>
		public static string MainWindow_DisableLocking
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DisableLocking", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Do you really want to delete the data source - {0}. Related Dataflow elements will be deleted..
		/// </summary>
		public static string MainWindow_DoYouReallyWantToDeleteTheDataSource_0_
		{
			get
			{
				// {0} is the data source name. This form warns that related Dataflow elements will
				// be deleted, and the "DF" variant below does not.
				return ResourceManager.GetString("MainWindow_DoYouReallyWantToDeleteTheDataSource_0_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Do you really want to delete the data source - {0}..
		/// </summary>
		public static string MainWindow_DoYouReallyWantToDeleteTheDataSource_0_DF
		{
			get
			{
				// This is the "DF" variant of the delete prompt above. It takes the same {0}
				// argument.
				return ResourceManager.GetString("MainWindow_DoYouReallyWantToDeleteTheDataSource_0_DF", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Do you really want to delete the resource - {0}..
		/// </summary>
		public static string MainWindow_DoYouReallyWantToDeleteTheResource_0_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DoYouReallyWantToDeleteTheResource_0_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Do you really want to delete the screen with title - {0}..
		/// </summary>
		public static string MainWindow_DoYouReallyWantToDeleteTheScreenWithTitle_0_
		{
			get
			{
				// {0} is the screen title, supplied by the caller.
				return ResourceManager.GetString("MainWindow_DoYouReallyWantToDeleteTheScreenWithTitle_0_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Do you really want to delete this function?.
		/// </summary>
		public static string MainWindow_DoYouReallyWantToDeleteThisFunction_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DoYouReallyWantToDeleteThisFunction_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Do you really want to rename the screen with title - {0}..
		/// </summary>
		public static string MainWindow_DoYouReallyWantToRenameTheScreenWithTitle_0_
		{
			get
			{
				// {0} is the screen title, supplied by the caller.
				return ResourceManager.GetString("MainWindow_DoYouReallyWantToRenameTheScreenWithTitle_0_", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Do you want to delete the current Dataflow element?.
		/// </summary>
		public static string MainWindow_DoYouWantToDeleteTheCurrentDataflowElement_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DoYouWantToDeleteTheCurrentDataflowElement_", resourceCulture);
			}
		}

		/// <summary>
		/// The "DF" suffix makes this a resource separate from the entry above. Both are read with
		/// the same pattern.
		/// </summary>
		public static string MainWindow_DoYouWantToDeleteTheCurrentDataflowElement_DF
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DoYouWantToDeleteTheCurrentDataflowElement_DF", resourceCulture);
			}
		}

		public static string MainWindow_DoYouWantToDeleteTheCurrentScreen_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DoYouWantToDeleteTheCurrentScreen_", resourceCulture);
			}
		}

		public static string MainWindow_DoYouWantToDeleteTheCurrentScript_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DoYouWantToDeleteTheCurrentScript_", resourceCulture);
			}
		}

		public static string MainWindow_DropYourFilesHereToAddToTheResources
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DropYourFilesHereToAddToTheResources", resourceCulture);
			}
		}

		/// <summary>
		/// The key contains "_only" with a lowercase o. The casing must match the resource name
		/// exactly.
		/// </summary>
		public static string MainWindow_Duplicate_onlyLockedControls_
		{
			get
			{
				return ResourceManager.GetString("MainWindow_Duplicate_onlyLockedControls_", resourceCulture);
			}
		}

		public static string MainWindow_DuplicateDataflow
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DuplicateDataflow", resourceCulture);
			}
		}

		public static string MainWindow_DuplicateDatasource
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DuplicateDatasource", resourceCulture);
			}
		}

		public static string MainWindow_DuplicateTimer
		{
			get
			{
				return ResourceManager.GetString("MainWindow_DuplicateTimer", resourceCulture);
			}
		}

		/// <summary>
		/// Like every accessor in this class, this returns null when the key is absent for the
		/// culture and its fallbacks.
		/// </summary>
		public static string MainWindow_EditActivationScript
		{
			get
			{
				return ResourceManager.GetString("MainWindow_EditActivationScript", resourceCulture);
			}
		}

		public static string MainWindow_Editor
		{
			get
			{
				return ResourceManager.GetString("MainWindow_Editor", resourceCulture);
			}
		}
	}
}
