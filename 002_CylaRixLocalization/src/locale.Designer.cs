namespace CylaRix.Localization {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder.
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str, ou rebuildez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class locale {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal locale() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CylaRix.Localization.locale", typeof(locale).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Label_SearchProject_Parcel_DownloadImage {
            get {
                return ResourceManager.GetString("Label_SearchProject_Parcel_DownloadImage", resourceCulture);
            }
        }
        
        public static string Notification_Declarant_Message_Invalid_Email_Address {
            get {
                return ResourceManager.GetString("Notification_Declarant_Message_Invalid_Email_Address", resourceCulture);
            }
        }
        
        public static string Notification_DPView_Warning_NoAddressSelected {
            get {
                return ResourceManager.GetString("Notification_DPView_Warning_NoAddressSelected", resourceCulture);
            }
        }
        
        public static string Notification_GeneratePdf_Error_FileLocked {
            get {
                return ResourceManager.GetString("Notification_GeneratePdf_Error_FileLocked", resourceCulture);
            }
        }
        
        public static string Notification_GeneratePdf_Message_ExportFinished {
            get {
                return ResourceManager.GetString("Notification_GeneratePdf_Message_ExportFinished", resourceCulture);
            }
        }
        
        public static string Notification_GeneratePdf_Message_ExportStarted {
            get {
                return ResourceManager.GetString("Notification_GeneratePdf_Message_ExportStarted", resourceCulture);
            }
        }
        
        public static string Notification_GeneratePdf_Title_ExportPdf {
            get {
                return ResourceManager.GetString("Notification_GeneratePdf_Title_ExportPdf", resourceCulture);
            }
        }
        
        public static string Notification_GeoServer {
            get {
                return ResourceManager.GetString("Notification_GeoServer", resourceCulture);
            }
        }
        
        public static string Notification_GeoServerUnavailable {
            get {
                return ResourceManager.GetString("Notification_GeoServerUnavailable", resourceCulture);
            }
        }
        
        public static string Notification_VideoPlayer_Description_UnableToLoad {
            get {
                return ResourceManager.GetString("Notification_VideoPlayer_Description_UnableToLoad", resourceCulture);
            }
        }
        
        public static string Notification_VideoPlayer_Description_UrlNotSpecified {
            get {
                return ResourceManager.GetString("Notification_VideoPlayer_Description_UrlNotSpecified", resourceCulture);
            }
        }
        
        public static string Notification_VideoPlayer_Title_UnableToLoad {
            get {
                return ResourceManager.GetString("Notification_VideoPlayer_Title_UnableToLoad", resourceCulture);
            }
        }
        
        public static string Notification_VideoPlayer_Title_UrlNotSpecified {
            get {
                return ResourceManager.GetString("Notification_VideoPlayer_Title_UrlNotSpecified", resourceCulture);
            }
        }
        
        public static string RadioButton_Declarant_You_Individual {
            get {
                return ResourceManager.GetString("RadioButton_Declarant_You_Individual", resourceCulture);
            }
        }
        
        public static string RadioButton_Declarant_You_Legal_Entity {
            get {
                return ResourceManager.GetString("RadioButton_Declarant_You_Legal_Entity", resourceCulture);
            }
        }
        
        public static string Settings_Home_Folder {
            get {
                return ResourceManager.GetString("Settings_Home_Folder", resourceCulture);
            }
        }
        
        public static string Settings_Menu_Position_Label {
            get {
                return ResourceManager.GetString("Settings_Menu_Position_Label", resourceCulture);
            }
        }
        
        public static string Settings_Menu_Position_LeftCompact {
            get {
                return ResourceManager.GetString("Settings_Menu_Position_LeftCompact", resourceCulture);
            }
        }
        
        public static string Text_Account_NoToken {
            get {
                return ResourceManager.GetString("Text_Account_NoToken", resourceCulture);
            }
        }
        
        public static string Text_Account_ServerUnavailable {
            get {
                return ResourceManager.GetString("Text_Account_ServerUnavailable", resourceCulture);
            }
        }
        
        public static string Text_Account_TokenExpired {
            get {
                return ResourceManager.GetString("Text_Account_TokenExpired", resourceCulture);
            }
        }
        
        public static string Text_Account_TokenPresent {
            get {
                return ResourceManager.GetString("Text_Account_TokenPresent", resourceCulture);
            }
        }
        
        public static string Text_Account_TokenValidUntil {
            get {
                return ResourceManager.GetString("Text_Account_TokenValidUntil", resourceCulture);
            }
        }
        
        public static string Text_AddToPdf {
            get {
                return ResourceManager.GetString("Text_AddToPdf", resourceCulture);
            }
        }
        
        public static string Text_CERFACreation {
            get {
                return ResourceManager.GetString("Text_CERFACreation", resourceCulture);
            }
        }
        
        public static string Text_ChooseDeclarationExist {
            get {
                return ResourceManager.GetString("Text_ChooseDeclarationExist", resourceCulture);
            }
        }
        
        public static string Text_CreateNewDeclaration {
            get {
                return ResourceManager.GetString("Text_CreateNewDeclaration", resourceCulture);
            }
        }
        
        public static string Text_CutLongitudinal {
            get {
                return ResourceManager.GetString("Text_CutLongitudinal", resourceCulture);
            }
        }
        
        public static string Text_CutTransversale {
            get {
                return ResourceManager.GetString("Text_CutTransversale", resourceCulture);
            }
        }
        
        public static string Text_Declarant_PageTitle {
            get {
                return ResourceManager.GetString("Text_Declarant_PageTitle", resourceCulture);
            }
        }
        
        public static string Text_DeclarationPrealable {
            get {
                return ResourceManager.GetString("Text_DeclarationPrealable", resourceCulture);
            }
        }
        
        public static string Text_DescriptiveNotice_AdditionalInformation {
            get {
                return ResourceManager.GetString("Text_DescriptiveNotice_AdditionalInformation", resourceCulture);
            }
        }
        
        public static string Text_DescriptiveNotice_ConstructionBreakDescription {
            get {
                return ResourceManager.GetString("Text_DescriptiveNotice_ConstructionBreakDescription", resourceCulture);
            }
        }
        
        public static string Text_DescriptiveNotice_Description {
            get {
                return ResourceManager.GetString("Text_DescriptiveNotice_Description", resourceCulture);
            }
        }
        
        public static string Text_DescriptiveNotice_GreenSpacesDescription {
            get {
                return ResourceManager.GetString("Text_DescriptiveNotice_GreenSpacesDescription", resourceCulture);
            }
        }
        
        public static string Text_DescriptiveNotice_MaterialsColorsDescription {
            get {
                return ResourceManager.GetString("Text_DescriptiveNotice_MaterialsColorsDescription", resourceCulture);
            }
        }
        
        public static string Text_DescriptiveNotice_PageTitle {
            get {
                return ResourceManager.GetString("Text_DescriptiveNotice_PageTitle", resourceCulture);
            }
        }
        
        public static string Text_DescriptiveNotice_ProjectDescription {
            get {
                return ResourceManager.GetString("Text_DescriptiveNotice_ProjectDescription", resourceCulture);
            }
        }
        
        public static string Text_GeneratePdf_PageTitle {
            get {
                return ResourceManager.GetString("Text_GeneratePdf_PageTitle", resourceCulture);
            }
        }
        
        public static string Text_MDP {
            get {
                return ResourceManager.GetString("Text_MDP", resourceCulture);
            }
        }
        
        public static string Text_NaturalFloor {
            get {
                return ResourceManager.GetString("Text_NaturalFloor", resourceCulture);
            }
        }
        
        public static string Text_PlanScale {
            get {
                return ResourceManager.GetString("Text_PlanScale", resourceCulture);
            }
        }
        
        public static string Text_ProjectNameEmpty {
            get {
                return ResourceManager.GetString("Text_ProjectNameEmpty", resourceCulture);
            }
        }
        
        public static string Text_RemoveFromPdf {
            get {
                return ResourceManager.GetString("Text_RemoveFromPdf", resourceCulture);
            }
        }
        
        public static string Text_SearchProject_Parcel_SearchProject {
            get {
                return ResourceManager.GetString("Text_SearchProject_Parcel_SearchProject", resourceCulture);
            }
        }
        
        public static string Text_ShortDescriptionProject {
            get {
                return ResourceManager.GetString("Text_ShortDescriptionProject", resourceCulture);
            }
        }
        
        public static string Text_TitleAddressLand {
            get {
                return ResourceManager.GetString("Text_TitleAddressLand", resourceCulture);
            }
        }
        
        public static string Title_DeclarantIdentityTitle {
            get {
                return ResourceManager.GetString("Title_DeclarantIdentityTitle", resourceCulture);
            }
        }
        
        public static string Title_LandAndProject {
            get {
                return ResourceManager.GetString("Title_LandAndProject", resourceCulture);
            }
        }
        
        public static string Tooltips_SearchProject_GeoImage_Move {
            get {
                return ResourceManager.GetString("Tooltips_SearchProject_GeoImage_Move", resourceCulture);
            }
        }
        
        public static string Tooltips_SearchProject_GeoScale_SelectScale {
            get {
                return ResourceManager.GetString("Tooltips_SearchProject_GeoScale_SelectScale", resourceCulture);
            }
        }
        
        public static string Tooltips_SearchProject_Parcel_InputParcel {
            get {
                return ResourceManager.GetString("Tooltips_SearchProject_Parcel_InputParcel", resourceCulture);
            }
        }
        
        public static string Tooltips_SearchProject_Parcel_InputPostalCode {
            get {
                return ResourceManager.GetString("Tooltips_SearchProject_Parcel_InputPostalCode", resourceCulture);
            }
        }
        
        public static string Tooltips_SearchProject_Parcel_InputSection {
            get {
                return ResourceManager.GetString("Tooltips_SearchProject_Parcel_InputSection", resourceCulture);
            }
        }
        
        public static string Tooltips_SearchProject_Parcel_SearchAddress {
            get {
                return ResourceManager.GetString("Tooltips_SearchProject_Parcel_SearchAddress", resourceCulture);
            }
        }
        
        public static string Tooltips_SearchProject_Parcel_SelectTown {
            get {
                return ResourceManager.GetString("Tooltips_SearchProject_Parcel_SelectTown", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Birthdate {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Birthdate", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_BP {
            get {
                return ResourceManager.GetString("Watermark_Declarant_BP", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Cedex {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Cedex", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Company_Name {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Company_Name", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Company_Type {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Company_Type", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Country {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Country", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_CP {
            get {
                return ResourceManager.GetString("Watermark_Declarant_CP", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Denomination {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Denomination", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Department {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Department", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Email_Address {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Email_Address", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_First_Name {
            get {
                return ResourceManager.GetString("Watermark_Declarant_First_Name", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Indicative {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Indicative", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Last_Name {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Last_Name", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Locality {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Locality", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Municipality {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Municipality", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Phone_Number {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Phone_Number", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Place_Name {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Place_Name", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_SiretNumber {
            get {
                return ResourceManager.GetString("Watermark_Declarant_SiretNumber", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Street_Name {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Street_Name", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Street_Number {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Street_Number", resourceCulture);
            }
        }
        
        public static string Watermark_Declarant_Territorial_Division {
            get {
                return ResourceManager.GetString("Watermark_Declarant_Territorial_Division", resourceCulture);
            }
        }
        
        public static string Watermark_DescriptiveNotice_TextToAdd {
            get {
                return ResourceManager.GetString("Watermark_DescriptiveNotice_TextToAdd", resourceCulture);
            }
        }
        
        public static string Watermark_SearchProject_Parcel_InputAddress {
            get {
                return ResourceManager.GetString("Watermark_SearchProject_Parcel_InputAddress", resourceCulture);
            }
        }
        
        public static string Word_3DInsertion {
            get {
                return ResourceManager.GetString("Word_3DInsertion", resourceCulture);
            }
        }
        
        public static string Word_3DView {
            get {
                return ResourceManager.GetString("Word_3DView", resourceCulture);
            }
        }
        
        public static string Word_Account {
            get {
                return ResourceManager.GetString("Word_Account", resourceCulture);
            }
        }
        
        public static string Word_Address {
            get {
                return ResourceManager.GetString("Word_Address", resourceCulture);
            }
        }
        
        public static string Word_CERFA {
            get {
                return ResourceManager.GetString("Word_CERFA", resourceCulture);
            }
        }
        
        public static string Word_Change {
            get {
                return ResourceManager.GetString("Word_Change", resourceCulture);
            }
        }
        
        public static string Word_Close {
            get {
                return ResourceManager.GetString("Word_Close", resourceCulture);
            }
        }
        
        public static string Word_Color {
            get {
                return ResourceManager.GetString("Word_Color", resourceCulture);
            }
        }
        
        public static string Word_Country {
            get {
                return ResourceManager.GetString("Word_Country", resourceCulture);
            }
        }
        
        public static string Word_CP {
            get {
                return ResourceManager.GetString("Word_CP", resourceCulture);
            }
        }
        
        public static string Word_Create {
            get {
                return ResourceManager.GetString("Word_Create", resourceCulture);
            }
        }
        
        public static string Word_Declarant {
            get {
                return ResourceManager.GetString("Word_Declarant", resourceCulture);
            }
        }
        
        public static string Word_Declarant_Abroad {
            get {
                return ResourceManager.GetString("Word_Declarant_Abroad", resourceCulture);
            }
        }
        
        public static string Word_Declarant_Contact_Details {
            get {
                return ResourceManager.GetString("Word_Declarant_Contact_Details", resourceCulture);
            }
        }
        
        public static string Word_Declarant_Individual {
            get {
                return ResourceManager.GetString("Word_Declarant_Individual", resourceCulture);
            }
        }
        
        public static string Word_Declarant_Legal_Entity {
            get {
                return ResourceManager.GetString("Word_Declarant_Legal_Entity", resourceCulture);
            }
        }
        
        public static string Word_Declarant_Mr {
            get {
                return ResourceManager.GetString("Word_Declarant_Mr", resourceCulture);
            }
        }
        
        public static string Word_Declarant_Mrs {
            get {
                return ResourceManager.GetString("Word_Declarant_Mrs", resourceCulture);
            }
        }
        
        public static string Word_Declarant_Other_Person {
            get {
                return ResourceManager.GetString("Word_Declarant_Other_Person", resourceCulture);
            }
        }
        
        public static string Word_Declarant_Place_Birth {
            get {
                return ResourceManager.GetString("Word_Declarant_Place_Birth", resourceCulture);
            }
        }
        
        public static string Word_Delete {
            get {
                return ResourceManager.GetString("Word_Delete", resourceCulture);
            }
        }
        
        public static string Word_DistantView {
            get {
                return ResourceManager.GetString("Word_DistantView", resourceCulture);
            }
        }
        
        public static string Word_DP {
            get {
                return ResourceManager.GetString("Word_DP", resourceCulture);
            }
        }
        
        public static string Word_English {
            get {
                return ResourceManager.GetString("Word_English", resourceCulture);
            }
        }
        
        public static string Word_Error {
            get {
                return ResourceManager.GetString("Word_Error", resourceCulture);
            }
        }
        
        public static string Word_ExplanatoryNote {
            get {
                return ResourceManager.GetString("Word_ExplanatoryNote", resourceCulture);
            }
        }
        
        public static string Word_Explorer {
            get {
                return ResourceManager.GetString("Word_Explorer", resourceCulture);
            }
        }
        
        public static string Word_Finished {
            get {
                return ResourceManager.GetString("Word_Finished", resourceCulture);
            }
        }
        
        public static string Word_FirstPage {
            get {
                return ResourceManager.GetString("Word_FirstPage", resourceCulture);
            }
        }
        
        public static string Word_FirstPage_Builder {
            get {
                return ResourceManager.GetString("Word_FirstPage_Builder", resourceCulture);
            }
        }
        
        public static string Word_FirstPage_CompanyName {
            get {
                return ResourceManager.GetString("Word_FirstPage_CompanyName", resourceCulture);
            }
        }
        
        public static string Word_FirstPage_LoadLogo {
            get {
                return ResourceManager.GetString("Word_FirstPage_LoadLogo", resourceCulture);
            }
        }
        
        public static string Word_FirstPage_ProjectOwner {
            get {
                return ResourceManager.GetString("Word_FirstPage_ProjectOwner", resourceCulture);
            }
        }
        
        public static string Word_French {
            get {
                return ResourceManager.GetString("Word_French", resourceCulture);
            }
        }
        
        public static string Word_Generate {
            get {
                return ResourceManager.GetString("Word_Generate", resourceCulture);
            }
        }
        
        public static string Word_GroundPlan {
            get {
                return ResourceManager.GetString("Word_GroundPlan", resourceCulture);
            }
        }
        
        public static string Word_Help {
            get {
                return ResourceManager.GetString("Word_Help", resourceCulture);
            }
        }
        
        public static string Word_JoinPiece {
            get {
                return ResourceManager.GetString("Word_JoinPiece", resourceCulture);
            }
        }
        
        public static string Word_Land {
            get {
                return ResourceManager.GetString("Word_Land", resourceCulture);
            }
        }
        
        public static string Word_Language {
            get {
                return ResourceManager.GetString("Word_Language", resourceCulture);
            }
        }
        
        public static string Word_Left {
            get {
                return ResourceManager.GetString("Word_Left", resourceCulture);
            }
        }
        
        public static string Word_License {
            get {
                return ResourceManager.GetString("Word_License", resourceCulture);
            }
        }
        
        public static string Word_LieuDit {
            get {
                return ResourceManager.GetString("Word_LieuDit", resourceCulture);
            }
        }
        
        public static string Word_LocationPlan {
            get {
                return ResourceManager.GetString("Word_LocationPlan", resourceCulture);
            }
        }
        
        public static string Word_Longitudinal {
            get {
                return ResourceManager.GetString("Word_Longitudinal", resourceCulture);
            }
        }
        
        public static string Word_Name {
            get {
                return ResourceManager.GetString("Word_Name", resourceCulture);
            }
        }
        
        public static string Word_NearbyEnvironment {
            get {
                return ResourceManager.GetString("Word_NearbyEnvironment", resourceCulture);
            }
        }
        
        public static string Word_News {
            get {
                return ResourceManager.GetString("Word_News", resourceCulture);
            }
        }
        
        public static string Word_Notice {
            get {
                return ResourceManager.GetString("Word_Notice", resourceCulture);
            }
        }
        
        public static string Word_Number {
            get {
                return ResourceManager.GetString("Word_Number", resourceCulture);
            }
        }
        
        public static string Word_Open {
            get {
                return ResourceManager.GetString("Word_Open", resourceCulture);
            }
        }
        
        public static string Word_Parcel {
            get {
                return ResourceManager.GetString("Word_Parcel", resourceCulture);
            }
        }
        
        public static string Word_Project {
            get {
                return ResourceManager.GetString("Word_Project", resourceCulture);
            }
        }
        
        public static string Word_RemoteEnvironment {
            get {
                return ResourceManager.GetString("Word_RemoteEnvironment", resourceCulture);
            }
        }
        
        public static string Word_Scale {
            get {
                return ResourceManager.GetString("Word_Scale", resourceCulture);
            }
        }
        
        public static string Word_Search {
            get {
                return ResourceManager.GetString("Word_Search", resourceCulture);
            }
        }
        
        public static string Word_SearchAddress {
            get {
                return ResourceManager.GetString("Word_SearchAddress", resourceCulture);
            }
        }
        
        public static string Word_Section {
            get {
                return ResourceManager.GetString("Word_Section", resourceCulture);
            }
        }
        
        public static string Word_SectionPlan {
            get {
                return ResourceManager.GetString("Word_SectionPlan", resourceCulture);
            }
        }
        
        public static string Word_SeparateDocuments {
            get {
                return ResourceManager.GetString("Word_SeparateDocuments", resourceCulture);
            }
        }
        
        public static string Word_Settings {
            get {
                return ResourceManager.GetString("Word_Settings", resourceCulture);
            }
        }
        
        public static string Word_SingleDocument {
            get {
                return ResourceManager.GetString("Word_SingleDocument", resourceCulture);
            }
        }
        
        public static string Word_SmallTown {
            get {
                return ResourceManager.GetString("Word_SmallTown", resourceCulture);
            }
        }
        
        public static string Word_Street {
            get {
                return ResourceManager.GetString("Word_Street", resourceCulture);
            }
        }
        
        public static string Word_Top {
            get {
                return ResourceManager.GetString("Word_Top", resourceCulture);
            }
        }
        
        public static string Word_Town {
            get {
                return ResourceManager.GetString("Word_Town", resourceCulture);
            }
        }
        
        public static string Word_Transversal {
            get {
                return ResourceManager.GetString("Word_Transversal", resourceCulture);
            }
        }
    }
}
