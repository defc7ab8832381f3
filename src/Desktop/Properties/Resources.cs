/*
 * Supplies toolbar and button icons as Xamarin.Forms Image views, one static property per icon.
 * Each getter builds a new Image on every read and sets its Source from a file name string, which
 * Xamarin.Forms turns into an ImageSource. Because a view can have only one parent, returning a
 * fresh instance lets the same icon appear in several toolbars or pages at once. Many properties
 * share one file, so different names can show the same picture.
 */
using System.Resources;
using System.Collections.Generic;
using Xamarin.Forms;


namespace Evtetro.WMS.Desktop.Properties
{
    /// <summary>
    /// A static class with no state; every member is a getter that allocates a new view.
    /// </summary>
    public static   class  Resources
    {            
        /// <summary>
        /// The string is converted to an ImageSource by an implicit conversion, so a plain file
        /// name becomes a file image source.
        /// </summary>
        public static   Image        Tool_Enter             { get { return new Image() {Source = ("enterkey.png")}; } }
        public static   Image        Tool_Lookup            { get { return new Image() {Source = ("search.png")}; } }
        public static   Image        Tool_Keyboard          { get { return new Image() {Source = ("keyboard.png")}; } }
        public static   Image        Tool_Reset             { get { return new Image() {Source = ("reset_filter.png")}; } }
        public static   Image        Tool_Submit            { get { return new Image() {Source = ("send.png")}; } }
        public static   Image        Tool_SubmitLauncher    { get { return new Image() { Source = ("submit.png")}; } }
        /// <summary>
        /// Uses the same file as Tool_Submit, so the two show the same icon.
        /// </summary>
        public static   Image        Tool_Process           { get { return new Image() { Source = ("send.png")}; } }
        public static   Image        Tool_Server            { get { return new Image() { Source = ("server.png")}; } }
        /// <summary>
        /// On and off states use two different files, so a caller swaps the Image to show the mode.
        /// </summary>
        public static   Image        Batchmode_On           { get { return new Image() { Source = ("link.png")}; } }
        public static   Image        Batchmode_Off          { get { return new Image() { Source = ("unlink.png")}; } }
        public static   Image        Review_btn             { get { return new Image() { Source = ("review.png")}; } }
        public static   Image        Settings               { get { return new Image() {Source = ("settings.png")}; } }
        public static   Image        Speech                  { get { return new Image() { Source = ("speech.png")}; } }

        /// <summary>
        /// The selected and unselected versions of a tool use separate files; the caller picks one
        /// property or the other to show state.
        /// </summary>
        public static   Image        Tool_ScanEach_Selected { get { return new Image() {Source = ("scaneach_on.png")}; } }
        public static   Image        Tool_ScanEach          { get { return new Image() {Source = ("scaneach.png")}; } }
        public static   Image        Tool_Scrap_Selected    { get { return new Image() {Source = ("Tool_Scrap_Selected.png")}; } }
        public static   Image        Tool_Scrap_UnSelected  { get { return new Image() {Source = ("Tool_Scrap_UnSelected.png")}; } }
        /// <summary>
        /// Tool_Lines_Selected reads Tool_Zero_Lines.png, and Tool_Lines reads the file with the
        /// _Unselected suffix.
        /// </summary>
        public static   Image        Tool_Lines_Selected    { get { return new Image() { Source = ("Tool_Zero_Lines.png")}; } }
        public static   Image        Tool_Lines             { get { return new Image() { Source = ("Tool_Zero_Lines_Unselected.png")}; } }

        public static   Image        Tool_Print             { get { return new Image() { Source = ("print.png")}; } }
        public static   Image        Tool_Print_auto        { get { return new Image() { Source = ("print_auto.png")}; } }
        public static   Image        Tool_Print_prompt      { get { return new Image() { Source = ("print_prompt.png")}; } }
        /// <summary>
        /// The four print properties each read their own file, one per print state.
        /// </summary>
        public static   Image        Tool_Print_active      { get { return new Image() { Source = ("print_on.png")}; } }

        /// <summary>
        /// trash.png is shared by this property, DelLot_btn, DelLot_serial, DelItem_btn and
        /// DelLot_order.
        /// </summary>
        public static   Image        Tool_trashcan          { get { return new Image() {Source = ("trash.png")}; } }         
        public static   Image        Login                  { get { return new Image() { Source = ("Login.png")}; } }
        public static   Image        Tool_forklift          { get { return new Image() { Source = ("forklift.png")}; } }
        public static   Image        Tool_Next              { get { return new Image() { Source = ("hashtag.png")}; } }

        /// <summary>
        /// Each read returns a separate Image, so these delete buttons can sit side by side even
        /// though they load the same file.
        /// </summary>
        public static   Image        DelLot_btn             { get { return new Image() { Source = ("trash.png")}; } }
        public static   Image        DelLot_serial          { get { return new Image() { Source = ("trash.png")}; } }
        public static   Image        DelItem_btn            { get { return new Image() { Source = ("trash.png")}; } }
        
        public static   Image        Tool_Green_Check       { get { return new Image() { Source = ("checkmark.png")}; } }
        public static   Image        Tool_Cancel            { get { return new Image() { Source = ("cancel.png")}; } }        

        /// <summary>
        /// Action_Ok and Action_Cancel reuse the checkmark and cancel files from Tool_Green_Check
        /// and Tool_Cancel.
        /// </summary>
        public static   Image        Action_Ok              { get { return new Image() { Source = ("checkmark.png")}; } }
        public static   Image        Action_Cancel          { get { return new Image() { Source = ("cancel.png")}; } }

        /// <summary>
        /// Green and On map to checkmark.png, and Red and Off map to cancel.png, so the four
        /// properties show only two distinct pictures.
        /// </summary>
        public static   Image        Action_Button_Green    { get { return new Image() { Source = ("checkmark.png")}; } }
        public static   Image        Action_Button_Red    { get { return new Image() { Source = ("cancel.png")}; } }

        public static   Image        Action_Button_Off    { get { return new Image() { Source = ("cancel.png")}; } }     
        public static   Image        Action_Button_On     { get { return new Image() { Source = ("checkmark.png")}; } }

        public static   Image        Tool_NextBox           { get { return new Image() { Source = ("newbox.png")}; } }
        /// <summary>
        /// question.png is shared by Tool_Login, Tool_Exit, Unresolved_btn, Tool_SO and Tool_Batch,
        /// so these show the same icon.
        /// </summary>
        public static   Image        Tool_Login             { get { return new Image() { Source = ("question.png")}; } }
        public static   Image        Tool_Settings          { get { return new Image() { Source = ("settings.png")}; } }

        public static   Image        Tool_Pallet            { get { return new Image() { Source = ("pallet.png")}; } }
        /// <summary>
        /// The enabled variant reads a separate file; Tool_Pallet and Pallet both read pallet.png.
        /// </summary>
        public static   Image        Tool_Pallet_enabled    { get { return new Image() { Source = ("pallet_enabled.png")}; } }
        /// <summary>
        /// Reads pallet_add.png, which no other property uses.
        /// </summary>
        public static   Image        NextPallet             { get { return new Image() { Source = ("pallet_add.png")}; } }
        public static   Image        Pallet                 { get { return new Image() { Source = ("pallet.png")}; } }
        public static   Image        Tool_Exit              { get { return new Image() { Source = ("question.png")}; } }
        public static   Image        Tool_PO                { get { return new Image() { Source = ("po.png")}; } }
        public static   Image        Tool_ASN               { get { return new Image() { Source = ("asn.png")}; } }

        public static   Image        Unresolved_btn         { get { return new Image() { Source = ("question.png")}; } }
        public static   Image        DelLot_order           { get { return new Image() { Source = ("trash.png")}; } }
        /// <summary>
        /// barcode.png is also read by Tool_Item and barcode_laser.
        /// </summary>
        public static   Image        Tool_Box               { get { return new Image() { Source = ("barcode.png")}; } }
        /// <summary>
        /// Reads the same newbox.png as Tool_NextBox.
        /// </summary>
        public static   Image        NextBox_btn            { get { return new Image() { Source = ("newbox.png")}; } }

        public static   Image        Tool_shield            { get { return new Image() { Source = ("shield.png")}; } }
        /// <summary>
        /// Move_End and Tool_FastForward both read fastforward.png.
        /// </summary>
        public static   Image        Move_End               { get { return new Image() { Source = ("fastforward.png")}; } }
        /// <summary>
        /// picklist.png is shared by Pick_List, Tool_Pick_List and List.
        /// </summary>
        public static   Image        Pick_List              { get { return new Image() { Source = ("picklist.png")}; } }
        public static   Image        Tool_FastForward       { get { return new Image() { Source = ("fastforward.png")}; } }
        public static   Image        Tool_Rewind            { get { return new Image() { Source = ("rewind.png")}; } }
        public static   Image        Tool_Pick_List         { get { return new Image() { Source = ("picklist.png")}; } }
      
        public static   Image        Tool_SyncLog           { get { return new Image() { Source = ("synclog.png")}; } }

        public static   Image        Tool_Select_Range      { get { return new Image() { Source = ("range.png")}; } }
        /// <summary>
        /// The range tool has a plain file and a separate _enabled file for its active state.
        /// </summary>
        public static   Image        Tool_Select_Range_Selected    { get { return new Image() { Source = ("range_enabled.png")}; } }

        public static   Image        Tool_Desc              { get { return new Image() { Source = ("document.png")}; } }
        public static   Image        Tool_Item              { get { return new Image() { Source = ("barcode.png")}; } }

        /// <summary>
        /// TRAY and EACH read tray.png and each.png.
        /// </summary>
        public static   Image        TRAY                   { get { return new Image() { Source = ("tray.png")}; } }
        public static   Image        EACH                   { get { return new Image() { Source = ("each.png")}; } }
        public static   Image        List                   { get { return new Image() { Source = ("picklist.png")}; } }

        public static   Image        AddToOrder             { get { return new Image() { Source = ("AddToOrder.png")}; } }
        public static   Image        Bin_Transfer           { get { return new Image() { Source = ("bin_transfer.png")}; } }
        public static   Image        NewMessage             { get { return new Image() { Source = ("new_message.png")}; } }
        public static   Image        Tool_CheckData         { get { return new Image() { Source = ("tool_checkdata.png")}; } }
        public static   Image        ParcelShipping         { get { return new Image() { Source = ("ParcelShipping.png")}; } }

        /// <summary>
        /// Camera reads camera.png. Tool_Camera and Tool_Camera_enabled read their own pair of
        /// files for the idle and active states.
        /// </summary>
        public static   Image        Camera                 { get { return new Image() { Source = ("camera.png")}; } }
        public static   Image        Tool_Camera            { get { return new Image() { Source = ("Tool_Camera.png")}; } }
        public static   Image        Tool_Camera_enabled    { get { return new Image() { Source = ("Tool_Camera_enabled.png")}; } }

        /// <summary>
        /// The property is named Tool_reload, but the file it reads is server_update.png.
        /// </summary>
        public static   Image        Tool_reload            { get { return new Image() { Source = ("server_update.png")}; } }

        public static   Image        Tool_SO                { get { return new Image() { Source = ("question.png")}; } }
        public static   Image        Tool_Batch             { get { return new Image() { Source = ("question.png")}; } }       
        public static   Image        Tool_Gauge             { get { return new Image() { Source = ("speedometer.png")}; } }
      
        /// <summary>
        /// Same pattern without constructor parentheses; the initializer still yields a new Image
        /// on each read.
        /// </summary>
        public static   Image        barcode_laser          { get { return new Image { Source = "barcode.png" }; } }       
        public static   Image        Tool_Document          { get { return new Image() { Source = ("Tool_document.png")}; } }
        /// <summary>
        /// Like every member here, nothing is cached: each access allocates a new Image, which the
        /// caller then owns.
        /// </summary>
        public static   Image        Tool_Add               { get { return new Image() { Source = ("add.png")}; } }
    }
}
