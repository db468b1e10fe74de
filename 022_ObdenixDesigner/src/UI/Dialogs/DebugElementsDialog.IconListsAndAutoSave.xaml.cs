/*
 * Supplies a debug dialog with fixed lists of icon resource names grouped by category, a small
 * type pairing a letter with a list of icon names, and the dialog's button and auto-save handlers.
 * GetDataRoot and GetVariableRoot reach into the main window's package explorer tree by fixed
 * position, so they depend on that tree's layout. OK and Cancel set DialogResult inside TryRun.
 * The auto-save toggle is loaded from a stored setting by LoadAutoSave, and
 * AutoSaveToggleButton_Click writes its new state back to that setting and passes it to the main
 * window.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.Windows.Tools.Controls;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using WpfControls = System.Windows.Controls;

namespace Obdenix.Designer.UI.Dialogs
{
    /// <summary>
    /// Interaktionslogik für DebugElementsDialog.xaml
    /// </summary>
    public partial class DebugElementsDialog : ObdenixWindow
    {
        /// <summary>
        /// Immutable pair of a letter and the icon names grouped under it; both properties are
        /// get-only, so they are fixed once the constructor runs.
        /// </summary>
        public sealed class IconLetterGroup
        {
            public IconLetterGroup(string letter, IReadOnlyList<string> icons) {
                Letter = letter;
                // The list reference is stored as given rather than copied, so the caller still
                // owns it, and any later change made through a mutable list behind it shows
                // through Icons.
                Icons = icons;
            }
            public string Letter { get; }
            public IReadOnlyList<string> Icons { get; }
        }

        /// <summary>
        /// Icon names with the pb_icon_ prefix, kept in the order written. The order is not
        /// strictly alphabetical (component_master comes before component_instance, and the obdenix
        /// entries follow paste), so any code that needs sorted output must sort. Being readonly
        /// only fixes the array reference; individual entries could still be reassigned.
        /// </summary>
        private static readonly string[] DesignerIconNames = new string[] {
            "pb_icon_accept","pb_icon_accumulate","pb_icon_add","pb_icon_add_column","pb_icon_aggregate","pb_icon_alert","pb_icon_align_bottom","pb_icon_align_center","pb_icon_align_left","pb_icon_align_middle","pb_icon_align_right","pb_icon_align_top","pb_icon_attachment","pb_icon_bin","pb_icon_bold","pb_icon_border_size","pb_icon_border_size_bottom","pb_icon_border_size_left","pb_icon_border_size_right","pb_icon_border_size_top","pb_icon_building_block","pb_icon_building_source","pb_icon_call_ended","pb_icon_call_incoming","pb_icon_call_started","pb_icon_center_control","pb_icon_certificate","pb_icon_cf","pb_icon_change_datatype","pb_icon_check","pb_icon_chevron_double_left","pb_icon_chevron_double_right","pb_icon_chevron_down","pb_icon_chevron_end","pb_icon_chevron_left","pb_icon_chevron_right","pb_icon_chevron_start","pb_icon_chevron_up","pb_icon_chip","pb_icon_cloud","pb_icon_cloud_disconnected","pb_icon_colors","pb_icon_comment_out","pb_icon_component","pb_icon_component_master","pb_icon_component_instance","pb_icon_constraints","pb_icon_copy","pb_icon_copy_dataflow","pb_icon_corner_radius","pb_icon_corner_radius_bottom_left","pb_icon_corner_radius_bottom_right","pb_icon_corner_radius_top_left","pb_icon_corner_radius_top_right","pb_icon_cross","pb_icon_database","pb_icon_dataflow","pb_icon_datetime_filter","pb_icon_datetime_format","pb_icon_description","pb_icon_dial_signal","pb_icon_down","pb_icon_download","pb_icon_drag_indicator","pb_icon_drawing","pb_icon_dropbox","pb_icon_dropdown_down","pb_icon_dropdown_end","pb_icon_dropdown_left","pb_icon_dropdown_right","pb_icon_dropdown_start","pb_icon_dropdown_up","pb_icon_duplicate","pb_icon_email","pb_icon_extension","pb_icon_file","pb_icon_file_empty","pb_icon_fill_bottom","pb_icon_fill_bottom_left","pb_icon_fill_bottom_right","pb_icon_fill_left","pb_icon_fill_right","pb_icon_fill_screen","pb_icon_fill_top","pb_icon_fill_top_left","pb_icon_fill_top_right","pb_icon_filter","pb_icon_filter_exclude","pb_icon_filter_include","pb_icon_find_unused","pb_icon_finger","pb_icon_flow","pb_icon_flow_project","pb_icon_flows","pb_icon_folder","pb_icon_folder_closed","pb_icon_folder_settings","pb_icon_font","pb_icon_frame","pb_icon_function","pb_icon_google_drive","pb_icon_group","pb_icon_help","pb_icon_hide","pb_icon_home","pb_icon_hub_files","pb_icon_hub_flow","pb_icon_hub_flow_list","pb_icon_hub_lists","pb_icon_hyperlink","pb_icon_info","pb_icon_italic","pb_icon_join","pb_icon_keyboard_a","pb_icon_keyboard_enter","pb_icon_layer_backwards","pb_icon_layer_forwards","pb_icon_left","pb_icon_light","pb_icon_lock","pb_icon_log","pb_icon_menu","pb_icon_microsoft","pb_icon_minus","pb_icon_multiselect","pb_icon_number_format","pb_icon_one_drive","pb_icon_padding","pb_icon_padding_bottom","pb_icon_padding_left","pb_icon_padding_right","pb_icon_padding_top","pb_icon_paper_bin","pb_icon_parameter","pb_icon_paste","pb_icon_obdenix","pb_icon_obdenix_box","pb_icon_obdenix_edge","pb_icon_obdenix_icon","pb_icon_pencil","pb_icon_phone","pb_icon_play","pb_icon_plus","pb_icon_product_box","pb_icon_product_edge","pb_icon_product_hub","pb_icon_redo","pb_icon_reload_fail","pb_icon_remove_duplicate","pb_icon_rename","pb_icon_reorder_column","pb_icon_replace","pb_icon_reset","pb_icon_resize","pb_icon_right","pb_icon_row_bottom","pb_icon_row_range","pb_icon_row_top","pb_icon_same_height","pb_icon_same_size","pb_icon_same_width","pb_icon_save","pb_icon_save_as","pb_icon_scale_width","pb_icon_screen","pb_icon_script","pb_icon_search","pb_icon_send_ai","pb_icon_settings","pb_icon_settings_error","pb_icon_shrink","pb_icon_shutdown","pb_icon_snapping_options","pb_icon_sort","pb_icon_sort_ascending","pb_icon_spacing_horizontal","pb_icon_spacing_remove_horizontal","pb_icon_spacing_remove_vertical","pb_icon_spacing_vertical","pb_icon_star","pb_icon_stop","pb_icon_subtract","pb_icon_swagger","pb_icon_synchronize","pb_icon_table_rows","pb_icon_tag","pb_icon_text_align_bottom","pb_icon_text_align_center_horizontal","pb_icon_text_align_center_vertical","pb_icon_text_align_justify","pb_icon_text_align_left","pb_icon_text_align_right","pb_icon_text_align_top","pb_icon_text_vertical","pb_icon_text_horizontal","pb_icon_text_horizontal_mirrored","pb_icon_theme","pb_icon_tiles","pb_icon_time","pb_icon_timer","pb_icon_to_back","pb_icon_to_front","pb_icon_uncomment","pb_icon_underline","pb_icon_undo","pb_icon_ungroup","pb_icon_union","pb_icon_unlock","pb_icon_up","pb_icon_update","pb_icon_upload","pb_icon_variable","pb_icon_view","pb_icon_warning","pb_icon_warning_red","pb_icon_waiting","pb_icon_web","pb_icon_youtube","pb_icon_zoom_in","pb_icon_zoom_out"
        };

        /// <summary>
        /// Names of control-type icons, all prefixed pb_control_; each source row holds related
        /// kinds, for example the second row lists the shape controls from rectangle to cloud.
        /// </summary>
        private static readonly string[] ControlIconNames = new string[] {
            "pb_control_text","pb_control_table_grid","pb_control_live_tile_box","pb_control_icon","pb_control_list_view","pb_control_tile","pb_control_tile_view","pb_control_image","pb_control_video","pb_control_photo_frame",
            "pb_control_rectangle","pb_control_line","pb_control_ellipse","pb_control_hexagon","pb_control_pentagon","pb_control_octagon","pb_control_triangle","pb_control_balloon","pb_control_cloud",
            "pb_control_rich_text","pb_control_pdf_viewer","pb_control_google_docs","pb_control_chart","pb_control_linear_gauge","pb_control_circular_gauge","pb_control_excel_chart",
            "pb_control_signal_block","pb_control_timeline_grid","pb_control_text_box","pb_control_button","pb_control_toggle_switch","pb_control_check_box","pb_control_radio_button",
            "pb_control_drop_down","pb_control_slider","pb_control_date_picker","pb_control_calendar","pb_control_time_picker","pb_control_qr_code","pb_control_web_page","pb_control_web_widget",
            "pb_control_power_bi_tile","pb_control_retro_flipper_block","pb_control_text_ticker"
        };

        /// <summary>
        /// Names of data source icons, all prefixed pb_datasource_, covering connectors, file
        /// formats and simple value types such as boolean, number and string.
        /// </summary>
        private static readonly string[] DataSourceIconNames = new string[] {
            "pb_datasource_addvariable","pb_datasource_azure_event_hub","pb_datasource_azure_iot_hub","pb_datasource_bacnet","pb_datasource_beckhoff","pb_datasource_boolean","pb_datasource_csv","pb_datasource_domain","pb_datasource_google_spreadsheets",
            "pb_datasource_json","pb_datasource_luascript","pb_datasource_mail","pb_datasource_mitsubishi","pb_datasource_modbus","pb_datasource_mqtt_broker","pb_datasource_ms_calendar","pb_datasource_ms_dynamics_nav","pb_datasource_ms_excel","pb_datasource_ms_todo",
            "pb_datasource_ms_teams","pb_datasource_ms_outlook","pb_datasource_number","pb_datasource_odata","pb_datasource_odbc","pb_datasource_opc_ua","pb_datasource_oracle_server","pb_datasource_rockwell","pb_datasource_rss_feed",
            "pb_datasource_sap","pb_datasource_sharepoint","pb_datasource_siemens_s7","pb_datasource_sql_server","pb_datasource_staticlist","pb_datasource_string","pb_datasource_time","pb_datasource_undefined","pb_datasource_url",
            "pb_datasource_webpage_table","pb_datasource_xml"
        };

        /// <summary>
        /// Names of window chrome icons: close, help, minimize, maximize and restore.
        /// </summary>
        private static readonly string[] WindowIconNames = new string[] {
            "pb_icon_window_close","pb_icon_window_help","pb_icon_window_minimize","pb_icon_window_maximize","pb_icon_window_restore"
        };

        /// <summary>
        /// Names of chart type icons, all prefixed pb_chart_, including the stacking variants and
        /// their _100 forms.
        /// </summary>
        private static readonly string[] ChartIconNames = new string[] {
            "pb_chart_area","pb_chart_area_range","pb_chart_bar","pb_chart_bar_threshold","pb_chart_bubble","pb_chart_candle","pb_chart_column","pb_chart_column_range","pb_chart_column_threshold",
            "pb_chart_doughnut","pb_chart_funnel","pb_chart_line","pb_chart_ohlc","pb_chart_pie","pb_chart_pyramid","pb_chart_scatter","pb_chart_spline","pb_chart_spline_area","pb_chart_stacking_area",
            "pb_chart_stacking_area_100","pb_chart_stacking_bar","pb_chart_stacking_bar_100","pb_chart_stacking_column","pb_chart_stacking_column_100","pb_chart_step_area"
        };

        /// <summary>
        /// Names of country flag icons.
        /// </summary>
        private static readonly string[] FlagIconNames = new string[] {
            "pb_icon_flag_ch","pb_icon_flag_de","pb_icon_flag_gb","pb_icon_flag_us"
        };

        /// <summary>
        /// Names of status icons for check, cross and warning states.
        /// </summary>
        private static readonly string[] StatusIconNames = new string[] {
            "pb_icon_status_check","pb_icon_status_cross","pb_icon_status_warning"
        };

        /// <summary>
        /// Takes the first root item of the package explorer and returns its first child. If the
        /// tree has no items, Items[0] throws. If the root is not a TreeViewNodeItem, the inner
        /// cast gives null and reading Children throws. If the child is some other type, the outer
        /// cast returns null to the caller. MainWindow.Current must already be set.
        /// </summary>
        internal TreeViewNodeItem GetDataRoot()
        {
            return ((MainWindow.Current.PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[0] as TreeViewNodeItem); // only Data node
        }

        /// <summary>
        /// Same path as GetDataRoot but takes the child at index 1. Both methods rely only on
        /// position, so if the root's children are reordered they return the wrong node without any
        /// error.
        /// </summary>
        internal TreeViewNodeItem GetVariableRoot()
        {
            return ((MainWindow.Current.PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[1] as TreeViewNodeItem); // only Variable node
        }

        /// <summary>
        /// Setting DialogResult to true on a window opened with ShowDialog closes it and makes
        /// ShowDialog return true; WPF throws if the window was not shown modally, and that call
        /// runs inside TryRun.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => {
                DialogResult = true;
            });
        }

        /// <summary>
        /// Setting DialogResult to false closes a modal window and makes ShowDialog return false.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => {
                DialogResult = false;
            });
        }

        /// <summary>
        /// Copies the stored auto-save debug flag into the toggle, so the dialog opens showing the
        /// value that AutoSaveToggleButton_Click last saved.
        /// </summary>
        private void LoadAutoSave()
        {
           AutoSaveToggleButton.IsChecked = SettingsHelper.ReadAutoSaveDebug();
        }

        /// <summary>
        /// Handles a click on the toggle: the new state is stored first, then applied to the main
        /// window.
        /// </summary>
        private void AutoSaveToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The (bool) cast unboxes the nullable IsChecked and throws if it is null, which is
            // the indeterminate state of a three-state toggle. Saving before calling
            // ToggleAutoSave means the setting is already written even if that call fails.
            SettingsHelper.SaveAutoSaveDebug((bool)AutoSaveToggleButton.IsChecked);
            // IsChecked is read a second time here rather than reused from the line above; since
            // nothing changes it between the two lines, the same value is passed on.
            MainWindow.Current.ToggleAutoSave((bool)AutoSaveToggleButton.IsChecked);
        }
    }
}
