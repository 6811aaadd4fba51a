namespace Probit_Calibrator
{
    partial class cMainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_tab_control = new System.Windows.Forms.TabControl();
            this.m_connection_page = new System.Windows.Forms.TabPage();
            this.m_connection_panel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_probit_label = new System.Windows.Forms.Label();
            this.m_probit_box = new System.Windows.Forms.ComboBox();
            this.m_probit_list_button = new System.Windows.Forms.Button();
            this.m_probit_connect_button = new System.Windows.Forms.Button();
            this.m_probit_disconnect_button = new System.Windows.Forms.Button();
            this.m_device_type_label = new System.Windows.Forms.Label();
            this.m_ammeter_label = new System.Windows.Forms.Label();
            this.m_ammeter_box = new System.Windows.Forms.ComboBox();
            this.m_ammeter_list_button = new System.Windows.Forms.Button();
            this.m_ammeter_connect_button = new System.Windows.Forms.Button();
            this.m_ammeter_disconnect_button = new System.Windows.Forms.Button();
            this.m_voltmeter_label = new System.Windows.Forms.Label();
            this.m_voltmeter_box = new System.Windows.Forms.ComboBox();
            this.m_voltmeter_list_button = new System.Windows.Forms.Button();
            this.m_voltmeter_connect_button = new System.Windows.Forms.Button();
            this.m_voltmeter_disconnect_button = new System.Windows.Forms.Button();
            this.m_light_meter_label = new System.Windows.Forms.Label();
            this.m_light_meter_box = new System.Windows.Forms.ComboBox();
            this.m_light_meter_list_button = new System.Windows.Forms.Button();
            this.m_light_meter_connect_button = new System.Windows.Forms.Button();
            this.m_light_meter_disconnect_button = new System.Windows.Forms.Button();
            this.m_scope_label = new System.Windows.Forms.Label();
            this.m_scope_box = new System.Windows.Forms.ComboBox();
            this.m_scope_list_button = new System.Windows.Forms.Button();
            this.m_scope_connect_button = new System.Windows.Forms.Button();
            this.m_scope_disconnect_button = new System.Windows.Forms.Button();
            this.m_power_supply_label = new System.Windows.Forms.Label();
            this.m_power_supply_box = new System.Windows.Forms.ComboBox();
            this.m_power_supply_list_button = new System.Windows.Forms.Button();
            this.m_power_supply_connect_button = new System.Windows.Forms.Button();
            this.m_power_supply_disconnect_button = new System.Windows.Forms.Button();
            this.m_rs232_adapter_label = new System.Windows.Forms.Label();
            this.m_rs232_adapter_box = new System.Windows.Forms.ComboBox();
            this.m_rs232_adapter_list_button = new System.Windows.Forms.Button();
            this.m_rs232_adapter_connect_button = new System.Windows.Forms.Button();
            this.m_rs232_adapter_disconnect_button = new System.Windows.Forms.Button();
            this.m_settings_page = new System.Windows.Forms.TabPage();
            this.m_settings_panel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_automated_current_box = new System.Windows.Forms.CheckBox();
            this.m_automated_voltage_box = new System.Windows.Forms.CheckBox();
            this.m_automated_light_box = new System.Windows.Forms.CheckBox();
            this.m_automated_scope_box = new System.Windows.Forms.CheckBox();
            this.m_automated_power_supply_box = new System.Windows.Forms.CheckBox();
            this.m_pre_adjustment_loops_label = new System.Windows.Forms.Label();
            this.m_pre_adjustment_loops_box = new System.Windows.Forms.NumericUpDown();
            this.m_long_relaxation_voltage_label = new System.Windows.Forms.Label();
            this.m_long_relaxation_voltage_box = new System.Windows.Forms.NumericUpDown();
            this.m_relaxation_voltage_label = new System.Windows.Forms.Label();
            this.m_relaxation_voltage_box = new System.Windows.Forms.NumericUpDown();
            this.m_long_relaxation_current_label = new System.Windows.Forms.Label();
            this.m_long_relaxation_current_box = new System.Windows.Forms.NumericUpDown();
            this.m_relaxation_current_label = new System.Windows.Forms.Label();
            this.m_relaxation_current_box = new System.Windows.Forms.NumericUpDown();
            this.m_storing_path_label = new System.Windows.Forms.Label();
            this.m_storing_path_box = new System.Windows.Forms.TextBox();
            this.m_storing_path_button = new System.Windows.Forms.Button();
            this.m_jobs_page = new System.Windows.Forms.TabPage();
            this.m_jobs_panel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_request_information_button = new System.Windows.Forms.Button();
            this.m_read_calibration_set_button = new System.Windows.Forms.Button();
            this.m_reset_button = new System.Windows.Forms.Button();
            this.m_reboot_button = new System.Windows.Forms.Button();
            this.m_calibration_mode_on_button = new System.Windows.Forms.Button();
            this.m_calibration_mode_off_button = new System.Windows.Forms.Button();
            this.m_calibration_pbl1_button = new System.Windows.Forms.Button();
            this.m_calibration_pbl2_button = new System.Windows.Forms.Button();
            this.m_do_calibration_box = new System.Windows.Forms.CheckBox();
            this.m_do_calibration_bps_box = new System.Windows.Forms.CheckBox();
            this.m_do_calibration_fet_box = new System.Windows.Forms.CheckBox();
            this.m_do_calibration_opa_box = new System.Windows.Forms.CheckBox();
            this.m_do_calibration_receiver_box = new System.Windows.Forms.CheckBox();
            this.m_do_calibration_analog_box = new System.Windows.Forms.CheckBox();
            this.m_do_calibration_scope_box = new System.Windows.Forms.CheckBox();
            this.m_do_testing_box = new System.Windows.Forms.CheckBox();
            this.m_transmitter_testing_only_box = new System.Windows.Forms.CheckBox();
            this.m_user_calibration_pbl2_button = new System.Windows.Forms.Button();
            this.m_user_receiver_box = new System.Windows.Forms.CheckBox();
            this.m_user_scope_box = new System.Windows.Forms.CheckBox();
            this.m_measure_field_button = new System.Windows.Forms.Button();
            this.m_quick_measure_box = new System.Windows.Forms.CheckBox();
            this.m_field_report_button = new System.Windows.Forms.Button();
            this.m_information_box = new System.Windows.Forms.TextBox();
            this.m_live_page = new System.Windows.Forms.TabPage();
            this.m_live_panel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_io_extension_data_label = new System.Windows.Forms.Label();
            this.m_io_extension_data_box = new System.Windows.Forms.TextBox();
            this.m_io_extension_button = new System.Windows.Forms.Button();
            this.m_live_read_box = new System.Windows.Forms.ComboBox();
            this.m_live_read_index_box = new System.Windows.Forms.NumericUpDown();
            this.m_live_read_button = new System.Windows.Forms.Button();
            this.m_nvm_system_label = new System.Windows.Forms.Label();
            this.m_nvm_system_box = new System.Windows.Forms.TextBox();
            this.m_nvm_system_button = new System.Windows.Forms.Button();
            this.m_nvm_dongle_label = new System.Windows.Forms.Label();
            this.m_nvm_dongle_box = new System.Windows.Forms.TextBox();
            this.m_nvm_dongle_button = new System.Windows.Forms.Button();
            this.m_nvm_evaluation_label = new System.Windows.Forms.Label();
            this.m_nvm_evaluation_box = new System.Windows.Forms.TextBox();
            this.m_nvm_evaluation_button = new System.Windows.Forms.Button();
            this.m_firmware_page = new System.Windows.Forms.TabPage();
            this.m_firmware_panel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_firmware_file_label = new System.Windows.Forms.Label();
            this.m_firmware_file_box = new System.Windows.Forms.TextBox();
            this.m_firmware_file_button = new System.Windows.Forms.Button();
            this.m_update_start_button = new System.Windows.Forms.Button();
            this.m_update_abort_button = new System.Windows.Forms.Button();
            this.m_update_progress_bar = new System.Windows.Forms.ProgressBar();
            this.m_update_log_box = new System.Windows.Forms.TextBox();
            this.m_output_box = new System.Windows.Forms.TextBox();
            this.m_refresh_timer = new System.Windows.Forms.Timer(this.components);
            // 
            // m_tab_control
            // 
            this.m_tab_control.Controls.Add(this.m_connection_page);
            this.m_tab_control.Controls.Add(this.m_settings_page);
            this.m_tab_control.Controls.Add(this.m_jobs_page);
            this.m_tab_control.Controls.Add(this.m_live_page);
            this.m_tab_control.Controls.Add(this.m_firmware_page);
            this.m_tab_control.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tab_control.Name = "m_tab_control";
            // 
            // m_connection_page
            // 
            this.m_connection_page.Controls.Add(this.m_connection_panel);
            this.m_connection_page.Name = "m_connection_page";
            this.m_connection_page.Text = "Connection";
            // 
            // m_connection_panel
            // 
            this.m_connection_panel.Controls.Add(this.m_probit_label);
            this.m_connection_panel.Controls.Add(this.m_probit_box);
            this.m_connection_panel.Controls.Add(this.m_probit_list_button);
            this.m_connection_panel.Controls.Add(this.m_probit_connect_button);
            this.m_connection_panel.Controls.Add(this.m_probit_disconnect_button);
            this.m_connection_panel.Controls.Add(this.m_device_type_label);
            this.m_connection_panel.Controls.Add(this.m_ammeter_label);
            this.m_connection_panel.Controls.Add(this.m_ammeter_box);
            this.m_connection_panel.Controls.Add(this.m_ammeter_list_button);
            this.m_connection_panel.Controls.Add(this.m_ammeter_connect_button);
            this.m_connection_panel.Controls.Add(this.m_ammeter_disconnect_button);
            this.m_connection_panel.Controls.Add(this.m_voltmeter_label);
            this.m_connection_panel.Controls.Add(this.m_voltmeter_box);
            this.m_connection_panel.Controls.Add(this.m_voltmeter_list_button);
            this.m_connection_panel.Controls.Add(this.m_voltmeter_connect_button);
            this.m_connection_panel.Controls.Add(this.m_voltmeter_disconnect_button);
            this.m_connection_panel.Controls.Add(this.m_light_meter_label);
            this.m_connection_panel.Controls.Add(this.m_light_meter_box);
            this.m_connection_panel.Controls.Add(this.m_light_meter_list_button);
            this.m_connection_panel.Controls.Add(this.m_light_meter_connect_button);
            this.m_connection_panel.Controls.Add(this.m_light_meter_disconnect_button);
            this.m_connection_panel.Controls.Add(this.m_scope_label);
            this.m_connection_panel.Controls.Add(this.m_scope_box);
            this.m_connection_panel.Controls.Add(this.m_scope_list_button);
            this.m_connection_panel.Controls.Add(this.m_scope_connect_button);
            this.m_connection_panel.Controls.Add(this.m_scope_disconnect_button);
            this.m_connection_panel.Controls.Add(this.m_power_supply_label);
            this.m_connection_panel.Controls.Add(this.m_power_supply_box);
            this.m_connection_panel.Controls.Add(this.m_power_supply_list_button);
            this.m_connection_panel.Controls.Add(this.m_power_supply_connect_button);
            this.m_connection_panel.Controls.Add(this.m_power_supply_disconnect_button);
            this.m_connection_panel.Controls.Add(this.m_rs232_adapter_label);
            this.m_connection_panel.Controls.Add(this.m_rs232_adapter_box);
            this.m_connection_panel.Controls.Add(this.m_rs232_adapter_list_button);
            this.m_connection_panel.Controls.Add(this.m_rs232_adapter_connect_button);
            this.m_connection_panel.Controls.Add(this.m_rs232_adapter_disconnect_button);
            this.m_connection_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_connection_panel.AutoScroll = true;
            this.m_connection_panel.Name = "m_connection_panel";
            this.m_connection_panel.SetFlowBreak(this.m_device_type_label, true);
            this.m_connection_panel.SetFlowBreak(this.m_ammeter_disconnect_button, true);
            this.m_connection_panel.SetFlowBreak(this.m_voltmeter_disconnect_button, true);
            this.m_connection_panel.SetFlowBreak(this.m_light_meter_disconnect_button, true);
            this.m_connection_panel.SetFlowBreak(this.m_scope_disconnect_button, true);
            this.m_connection_panel.SetFlowBreak(this.m_power_supply_disconnect_button, true);
            this.m_connection_panel.SetFlowBreak(this.m_rs232_adapter_disconnect_button, true);
            // 
            // m_probit_label
            // 
            this.m_probit_label.Name = "m_probit_label";
            this.m_probit_label.AutoSize = true;
            this.m_probit_label.Text = "Probit";
            this.m_probit_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_probit_box
            // 
            this.m_probit_box.Name = "m_probit_box";
            this.m_probit_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_probit_box.Width = 250;
            // 
            // m_probit_list_button
            // 
            this.m_probit_list_button.Name = "m_probit_list_button";
            this.m_probit_list_button.AutoSize = true;
            this.m_probit_list_button.Text = "List";
            this.m_probit_list_button.Click += new System.EventHandler(this.ProbitListBtn_Click);
            // 
            // m_probit_connect_button
            // 
            this.m_probit_connect_button.Name = "m_probit_connect_button";
            this.m_probit_connect_button.AutoSize = true;
            this.m_probit_connect_button.Text = "Connect";
            this.m_probit_connect_button.Click += new System.EventHandler(this.ProbitConnectBtn_Click);
            // 
            // m_probit_disconnect_button
            // 
            this.m_probit_disconnect_button.Name = "m_probit_disconnect_button";
            this.m_probit_disconnect_button.AutoSize = true;
            this.m_probit_disconnect_button.Text = "Disconnect";
            this.m_probit_disconnect_button.Click += new System.EventHandler(this.ProbitDisconnectBtn_Click);
            // 
            // m_device_type_label
            // 
            this.m_device_type_label.Name = "m_device_type_label";
            this.m_device_type_label.AutoSize = true;
            this.m_device_type_label.Text = "not connected";
            this.m_device_type_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_ammeter_label
            // 
            this.m_ammeter_label.Name = "m_ammeter_label";
            this.m_ammeter_label.AutoSize = true;
            this.m_ammeter_label.Text = "Ammeter";
            this.m_ammeter_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_ammeter_box
            // 
            this.m_ammeter_box.Name = "m_ammeter_box";
            this.m_ammeter_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ammeter_box.Width = 250;
            // 
            // m_ammeter_list_button
            // 
            this.m_ammeter_list_button.Name = "m_ammeter_list_button";
            this.m_ammeter_list_button.AutoSize = true;
            this.m_ammeter_list_button.Text = "List";
            // 
            // m_ammeter_connect_button
            // 
            this.m_ammeter_connect_button.Name = "m_ammeter_connect_button";
            this.m_ammeter_connect_button.AutoSize = true;
            this.m_ammeter_connect_button.Text = "Connect";
            // 
            // m_ammeter_disconnect_button
            // 
            this.m_ammeter_disconnect_button.Name = "m_ammeter_disconnect_button";
            this.m_ammeter_disconnect_button.AutoSize = true;
            this.m_ammeter_disconnect_button.Text = "Disconnect";
            // 
            // m_voltmeter_label
            // 
            this.m_voltmeter_label.Name = "m_voltmeter_label";
            this.m_voltmeter_label.AutoSize = true;
            this.m_voltmeter_label.Text = "Voltmeter";
            this.m_voltmeter_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_voltmeter_box
            // 
            this.m_voltmeter_box.Name = "m_voltmeter_box";
            this.m_voltmeter_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_voltmeter_box.Width = 250;
            // 
            // m_voltmeter_list_button
            // 
            this.m_voltmeter_list_button.Name = "m_voltmeter_list_button";
            this.m_voltmeter_list_button.AutoSize = true;
            this.m_voltmeter_list_button.Text = "List";
            // 
            // m_voltmeter_connect_button
            // 
            this.m_voltmeter_connect_button.Name = "m_voltmeter_connect_button";
            this.m_voltmeter_connect_button.AutoSize = true;
            this.m_voltmeter_connect_button.Text = "Connect";
            // 
            // m_voltmeter_disconnect_button
            // 
            this.m_voltmeter_disconnect_button.Name = "m_voltmeter_disconnect_button";
            this.m_voltmeter_disconnect_button.AutoSize = true;
            this.m_voltmeter_disconnect_button.Text = "Disconnect";
            // 
            // m_light_meter_label
            // 
            this.m_light_meter_label.Name = "m_light_meter_label";
            this.m_light_meter_label.AutoSize = true;
            this.m_light_meter_label.Text = "Light meter";
            this.m_light_meter_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_light_meter_box
            // 
            this.m_light_meter_box.Name = "m_light_meter_box";
            this.m_light_meter_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_light_meter_box.Width = 250;
            // 
            // m_light_meter_list_button
            // 
            this.m_light_meter_list_button.Name = "m_light_meter_list_button";
            this.m_light_meter_list_button.AutoSize = true;
            this.m_light_meter_list_button.Text = "List";
            // 
            // m_light_meter_connect_button
            // 
            this.m_light_meter_connect_button.Name = "m_light_meter_connect_button";
            this.m_light_meter_connect_button.AutoSize = true;
            this.m_light_meter_connect_button.Text = "Connect";
            // 
            // m_light_meter_disconnect_button
            // 
            this.m_light_meter_disconnect_button.Name = "m_light_meter_disconnect_button";
            this.m_light_meter_disconnect_button.AutoSize = true;
            this.m_light_meter_disconnect_button.Text = "Disconnect";
            // 
            // m_scope_label
            // 
            this.m_scope_label.Name = "m_scope_label";
            this.m_scope_label.AutoSize = true;
            this.m_scope_label.Text = "Scope";
            this.m_scope_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_scope_box
            // 
            this.m_scope_box.Name = "m_scope_box";
            this.m_scope_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_scope_box.Width = 250;
            // 
            // m_scope_list_button
            // 
            this.m_scope_list_button.Name = "m_scope_list_button";
            this.m_scope_list_button.AutoSize = true;
            this.m_scope_list_button.Text = "List";
            // 
            // m_scope_connect_button
            // 
            this.m_scope_connect_button.Name = "m_scope_connect_button";
            this.m_scope_connect_button.AutoSize = true;
            this.m_scope_connect_button.Text = "Connect";
            // 
            // m_scope_disconnect_button
            // 
            this.m_scope_disconnect_button.Name = "m_scope_disconnect_button";
            this.m_scope_disconnect_button.AutoSize = true;
            this.m_scope_disconnect_button.Text = "Disconnect";
            // 
            // m_power_supply_label
            // 
            this.m_power_supply_label.Name = "m_power_supply_label";
            this.m_power_supply_label.AutoSize = true;
            this.m_power_supply_label.Text = "Power supply";
            this.m_power_supply_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_power_supply_box
            // 
            this.m_power_supply_box.Name = "m_power_supply_box";
            this.m_power_supply_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_power_supply_box.Width = 250;
            // 
            // m_power_supply_list_button
            // 
            this.m_power_supply_list_button.Name = "m_power_supply_list_button";
            this.m_power_supply_list_button.AutoSize = true;
            this.m_power_supply_list_button.Text = "List";
            // 
            // m_power_supply_connect_button
            // 
            this.m_power_supply_connect_button.Name = "m_power_supply_connect_button";
            this.m_power_supply_connect_button.AutoSize = true;
            this.m_power_supply_connect_button.Text = "Connect";
            // 
            // m_power_supply_disconnect_button
            // 
            this.m_power_supply_disconnect_button.Name = "m_power_supply_disconnect_button";
            this.m_power_supply_disconnect_button.AutoSize = true;
            this.m_power_supply_disconnect_button.Text = "Disconnect";
            // 
            // m_rs232_adapter_label
            // 
            this.m_rs232_adapter_label.Name = "m_rs232_adapter_label";
            this.m_rs232_adapter_label.AutoSize = true;
            this.m_rs232_adapter_label.Text = "RS232 adapter";
            this.m_rs232_adapter_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_rs232_adapter_box
            // 
            this.m_rs232_adapter_box.Name = "m_rs232_adapter_box";
            this.m_rs232_adapter_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_rs232_adapter_box.Width = 250;
            // 
            // m_rs232_adapter_list_button
            // 
            this.m_rs232_adapter_list_button.Name = "m_rs232_adapter_list_button";
            this.m_rs232_adapter_list_button.AutoSize = true;
            this.m_rs232_adapter_list_button.Text = "List";
            // 
            // m_rs232_adapter_connect_button
            // 
            this.m_rs232_adapter_connect_button.Name = "m_rs232_adapter_connect_button";
            this.m_rs232_adapter_connect_button.AutoSize = true;
            this.m_rs232_adapter_connect_button.Text = "Connect";
            // 
            // m_rs232_adapter_disconnect_button
            // 
            this.m_rs232_adapter_disconnect_button.Name = "m_rs232_adapter_disconnect_button";
            this.m_rs232_adapter_disconnect_button.AutoSize = true;
            this.m_rs232_adapter_disconnect_button.Text = "Disconnect";
            // 
            // m_settings_page
            // 
            this.m_settings_page.Controls.Add(this.m_settings_panel);
            this.m_settings_page.Name = "m_settings_page";
            this.m_settings_page.Text = "Settings";
            // 
            // m_settings_panel
            // 
            this.m_settings_panel.Controls.Add(this.m_automated_current_box);
            this.m_settings_panel.Controls.Add(this.m_automated_voltage_box);
            this.m_settings_panel.Controls.Add(this.m_automated_light_box);
            this.m_settings_panel.Controls.Add(this.m_automated_scope_box);
            this.m_settings_panel.Controls.Add(this.m_automated_power_supply_box);
            this.m_settings_panel.Controls.Add(this.m_pre_adjustment_loops_label);
            this.m_settings_panel.Controls.Add(this.m_pre_adjustment_loops_box);
            this.m_settings_panel.Controls.Add(this.m_long_relaxation_voltage_label);
            this.m_settings_panel.Controls.Add(this.m_long_relaxation_voltage_box);
            this.m_settings_panel.Controls.Add(this.m_relaxation_voltage_label);
            this.m_settings_panel.Controls.Add(this.m_relaxation_voltage_box);
            this.m_settings_panel.Controls.Add(this.m_long_relaxation_current_label);
            this.m_settings_panel.Controls.Add(this.m_long_relaxation_current_box);
            this.m_settings_panel.Controls.Add(this.m_relaxation_current_label);
            this.m_settings_panel.Controls.Add(this.m_relaxation_current_box);
            this.m_settings_panel.Controls.Add(this.m_storing_path_label);
            this.m_settings_panel.Controls.Add(this.m_storing_path_box);
            this.m_settings_panel.Controls.Add(this.m_storing_path_button);
            this.m_settings_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_settings_panel.AutoScroll = true;
            this.m_settings_panel.Name = "m_settings_panel";
            this.m_settings_panel.SetFlowBreak(this.m_automated_current_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_automated_voltage_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_automated_light_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_automated_scope_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_automated_power_supply_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_pre_adjustment_loops_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_long_relaxation_voltage_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_relaxation_voltage_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_long_relaxation_current_box, true);
            this.m_settings_panel.SetFlowBreak(this.m_relaxation_current_box, true);
            // 
            // m_automated_current_box
            // 
            this.m_automated_current_box.Name = "m_automated_current_box";
            this.m_automated_current_box.AutoSize = true;
            this.m_automated_current_box.Text = "Automated current measure";
            // 
            // m_automated_voltage_box
            // 
            this.m_automated_voltage_box.Name = "m_automated_voltage_box";
            this.m_automated_voltage_box.AutoSize = true;
            this.m_automated_voltage_box.Text = "Automated voltage measure";
            // 
            // m_automated_light_box
            // 
            this.m_automated_light_box.Name = "m_automated_light_box";
            this.m_automated_light_box.AutoSize = true;
            this.m_automated_light_box.Text = "Automated light measure";
            // 
            // m_automated_scope_box
            // 
            this.m_automated_scope_box.Name = "m_automated_scope_box";
            this.m_automated_scope_box.AutoSize = true;
            this.m_automated_scope_box.Text = "Automated scope measure";
            // 
            // m_automated_power_supply_box
            // 
            this.m_automated_power_supply_box.Name = "m_automated_power_supply_box";
            this.m_automated_power_supply_box.AutoSize = true;
            this.m_automated_power_supply_box.Text = "Automated power supply setup";
            // 
            // m_pre_adjustment_loops_label
            // 
            this.m_pre_adjustment_loops_label.Name = "m_pre_adjustment_loops_label";
            this.m_pre_adjustment_loops_label.AutoSize = true;
            this.m_pre_adjustment_loops_label.Text = "Pre-adjustment loops";
            this.m_pre_adjustment_loops_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_pre_adjustment_loops_box
            // 
            this.m_pre_adjustment_loops_box.Name = "m_pre_adjustment_loops_box";
            this.m_pre_adjustment_loops_box.Maximum = 100000;
            // 
            // m_long_relaxation_voltage_label
            // 
            this.m_long_relaxation_voltage_label.Name = "m_long_relaxation_voltage_label";
            this.m_long_relaxation_voltage_label.AutoSize = true;
            this.m_long_relaxation_voltage_label.Text = "Long relaxation time voltage (ms)";
            this.m_long_relaxation_voltage_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_long_relaxation_voltage_box
            // 
            this.m_long_relaxation_voltage_box.Name = "m_long_relaxation_voltage_box";
            this.m_long_relaxation_voltage_box.Maximum = 100000;
            // 
            // m_relaxation_voltage_label
            // 
            this.m_relaxation_voltage_label.Name = "m_relaxation_voltage_label";
            this.m_relaxation_voltage_label.AutoSize = true;
            this.m_relaxation_voltage_label.Text = "Relaxation time voltage (ms)";
            this.m_relaxation_voltage_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_relaxation_voltage_box
            // 
            this.m_relaxation_voltage_box.Name = "m_relaxation_voltage_box";
            this.m_relaxation_voltage_box.Maximum = 100000;
            // 
            // m_long_relaxation_current_label
            // 
            this.m_long_relaxation_current_label.Name = "m_long_relaxation_current_label";
            this.m_long_relaxation_current_label.AutoSize = true;
            this.m_long_relaxation_current_label.Text = "Long relaxation time current (ms)";
            this.m_long_relaxation_current_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_long_relaxation_current_box
            // 
            this.m_long_relaxation_current_box.Name = "m_long_relaxation_current_box";
            this.m_long_relaxation_current_box.Maximum = 100000;
            // 
            // m_relaxation_current_label
            // 
            this.m_relaxation_current_label.Name = "m_relaxation_current_label";
            this.m_relaxation_current_label.AutoSize = true;
            this.m_relaxation_current_label.Text = "Relaxation time current (ms)";
            this.m_relaxation_current_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_relaxation_current_box
            // 
            this.m_relaxation_current_box.Name = "m_relaxation_current_box";
            this.m_relaxation_current_box.Maximum = 100000;
            // 
            // m_storing_path_label
            // 
            this.m_storing_path_label.Name = "m_storing_path_label";
            this.m_storing_path_label.AutoSize = true;
            this.m_storing_path_label.Text = "Storing path";
            this.m_storing_path_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_storing_path_box
            // 
            this.m_storing_path_box.Name = "m_storing_path_box";
            this.m_storing_path_box.Width = 500;
            // 
            // m_storing_path_button
            // 
            this.m_storing_path_button.Name = "m_storing_path_button";
            this.m_storing_path_button.AutoSize = true;
            this.m_storing_path_button.Text = "...";
            this.m_storing_path_button.Click += new System.EventHandler(this.StoringPathBtn_Click);
            // 
            // m_jobs_page
            // 
            this.m_jobs_page.Controls.Add(this.m_jobs_panel);
            this.m_jobs_page.Name = "m_jobs_page";
            this.m_jobs_page.Text = "Jobs";
            // 
            // m_jobs_panel
            // 
            this.m_jobs_panel.Controls.Add(this.m_request_information_button);
            this.m_jobs_panel.Controls.Add(this.m_read_calibration_set_button);
            this.m_jobs_panel.Controls.Add(this.m_reset_button);
            this.m_jobs_panel.Controls.Add(this.m_reboot_button);
            this.m_jobs_panel.Controls.Add(this.m_calibration_mode_on_button);
            this.m_jobs_panel.Controls.Add(this.m_calibration_mode_off_button);
            this.m_jobs_panel.Controls.Add(this.m_calibration_pbl1_button);
            this.m_jobs_panel.Controls.Add(this.m_calibration_pbl2_button);
            this.m_jobs_panel.Controls.Add(this.m_do_calibration_box);
            this.m_jobs_panel.Controls.Add(this.m_do_calibration_bps_box);
            this.m_jobs_panel.Controls.Add(this.m_do_calibration_fet_box);
            this.m_jobs_panel.Controls.Add(this.m_do_calibration_opa_box);
            this.m_jobs_panel.Controls.Add(this.m_do_calibration_receiver_box);
            this.m_jobs_panel.Controls.Add(this.m_do_calibration_analog_box);
            this.m_jobs_panel.Controls.Add(this.m_do_calibration_scope_box);
            this.m_jobs_panel.Controls.Add(this.m_do_testing_box);
            this.m_jobs_panel.Controls.Add(this.m_transmitter_testing_only_box);
            this.m_jobs_panel.Controls.Add(this.m_user_calibration_pbl2_button);
            this.m_jobs_panel.Controls.Add(this.m_user_receiver_box);
            this.m_jobs_panel.Controls.Add(this.m_user_scope_box);
            this.m_jobs_panel.Controls.Add(this.m_measure_field_button);
            this.m_jobs_panel.Controls.Add(this.m_quick_measure_box);
            this.m_jobs_panel.Controls.Add(this.m_field_report_button);
            this.m_jobs_panel.Controls.Add(this.m_information_box);
            this.m_jobs_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_jobs_panel.AutoScroll = true;
            this.m_jobs_panel.Name = "m_jobs_panel";
            this.m_jobs_panel.SetFlowBreak(this.m_calibration_mode_off_button, true);
            this.m_jobs_panel.SetFlowBreak(this.m_calibration_pbl1_button, true);
            this.m_jobs_panel.SetFlowBreak(this.m_transmitter_testing_only_box, true);
            this.m_jobs_panel.SetFlowBreak(this.m_user_scope_box, true);
            this.m_jobs_panel.SetFlowBreak(this.m_field_report_button, true);
            // 
            // m_request_information_button
            // 
            this.m_request_information_button.Name = "m_request_information_button";
            this.m_request_information_button.AutoSize = true;
            this.m_request_information_button.Text = "Request information";
            this.m_request_information_button.Click += new System.EventHandler(this.RequestInformationBtn_Click);
            // 
            // m_read_calibration_set_button
            // 
            this.m_read_calibration_set_button.Name = "m_read_calibration_set_button";
            this.m_read_calibration_set_button.AutoSize = true;
            this.m_read_calibration_set_button.Text = "Read calibration set";
            this.m_read_calibration_set_button.Click += new System.EventHandler(this.ReadCalibrationSetBtn_Click);
            // 
            // m_reset_button
            // 
            this.m_reset_button.Name = "m_reset_button";
            this.m_reset_button.AutoSize = true;
            this.m_reset_button.Text = "Reset";
            this.m_reset_button.Click += new System.EventHandler(this.ResetBtn_Click);
            // 
            // m_reboot_button
            // 
            this.m_reboot_button.Name = "m_reboot_button";
            this.m_reboot_button.AutoSize = true;
            this.m_reboot_button.Text = "Reboot";
            this.m_reboot_button.Click += new System.EventHandler(this.RebootBtn_Click);
            // 
            // m_calibration_mode_on_button
            // 
            this.m_calibration_mode_on_button.Name = "m_calibration_mode_on_button";
            this.m_calibration_mode_on_button.AutoSize = true;
            this.m_calibration_mode_on_button.Text = "Calibration mode on";
            this.m_calibration_mode_on_button.Click += new System.EventHandler(this.CalibrationModeOnBtn_Click);
            // 
            // m_calibration_mode_off_button
            // 
            this.m_calibration_mode_off_button.Name = "m_calibration_mode_off_button";
            this.m_calibration_mode_off_button.AutoSize = true;
            this.m_calibration_mode_off_button.Text = "Calibration mode off";
            this.m_calibration_mode_off_button.Click += new System.EventHandler(this.CalibrationModeOffBtn_Click);
            // 
            // m_calibration_pbl1_button
            // 
            this.m_calibration_pbl1_button.Name = "m_calibration_pbl1_button";
            this.m_calibration_pbl1_button.AutoSize = true;
            this.m_calibration_pbl1_button.Text = "PBL1 calibration";
            this.m_calibration_pbl1_button.Click += new System.EventHandler(this.CalibrationPBL1Btn_Click);
            // 
            // m_calibration_pbl2_button
            // 
            this.m_calibration_pbl2_button.Name = "m_calibration_pbl2_button";
            this.m_calibration_pbl2_button.AutoSize = true;
            this.m_calibration_pbl2_button.Text = "PBL2 factory calibration";
            this.m_calibration_pbl2_button.Click += new System.EventHandler(this.CalibrationPBL2Btn_Click);
            // 
            // m_do_calibration_box
            // 
            this.m_do_calibration_box.Name = "m_do_calibration_box";
            this.m_do_calibration_box.AutoSize = true;
            this.m_do_calibration_box.Text = "Calibration";
            this.m_do_calibration_box.ThreeState = true;
            this.m_do_calibration_box.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            // 
            // m_do_calibration_bps_box
            // 
            this.m_do_calibration_bps_box.Name = "m_do_calibration_bps_box";
            this.m_do_calibration_bps_box.AutoSize = true;
            this.m_do_calibration_bps_box.Text = "BPS";
            this.m_do_calibration_bps_box.ThreeState = true;
            this.m_do_calibration_bps_box.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            // 
            // m_do_calibration_fet_box
            // 
            this.m_do_calibration_fet_box.Name = "m_do_calibration_fet_box";
            this.m_do_calibration_fet_box.AutoSize = true;
            this.m_do_calibration_fet_box.Text = "FET";
            this.m_do_calibration_fet_box.ThreeState = true;
            this.m_do_calibration_fet_box.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            // 
            // m_do_calibration_opa_box
            // 
            this.m_do_calibration_opa_box.Name = "m_do_calibration_opa_box";
            this.m_do_calibration_opa_box.AutoSize = true;
            this.m_do_calibration_opa_box.Text = "OPA";
            this.m_do_calibration_opa_box.ThreeState = true;
            this.m_do_calibration_opa_box.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            // 
            // m_do_calibration_receiver_box
            // 
            this.m_do_calibration_receiver_box.Name = "m_do_calibration_receiver_box";
            this.m_do_calibration_receiver_box.AutoSize = true;
            this.m_do_calibration_receiver_box.Text = "Receiver";
            this.m_do_calibration_receiver_box.ThreeState = true;
            this.m_do_calibration_receiver_box.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            // 
            // m_do_calibration_analog_box
            // 
            this.m_do_calibration_analog_box.Name = "m_do_calibration_analog_box";
            this.m_do_calibration_analog_box.AutoSize = true;
            this.m_do_calibration_analog_box.Text = "Analog";
            this.m_do_calibration_analog_box.ThreeState = true;
            this.m_do_calibration_analog_box.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            // 
            // m_do_calibration_scope_box
            // 
            this.m_do_calibration_scope_box.Name = "m_do_calibration_scope_box";
            this.m_do_calibration_scope_box.AutoSize = true;
            this.m_do_calibration_scope_box.Text = "Scope";
            this.m_do_calibration_scope_box.ThreeState = true;
            this.m_do_calibration_scope_box.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            // 
            // m_do_testing_box
            // 
            this.m_do_testing_box.Name = "m_do_testing_box";
            this.m_do_testing_box.AutoSize = true;
            this.m_do_testing_box.Text = "Testing";
            this.m_do_testing_box.ThreeState = true;
            this.m_do_testing_box.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            // 
            // m_transmitter_testing_only_box
            // 
            this.m_transmitter_testing_only_box.Name = "m_transmitter_testing_only_box";
            this.m_transmitter_testing_only_box.AutoSize = true;
            this.m_transmitter_testing_only_box.Text = "Transmitter testing only";
            // 
            // m_user_calibration_pbl2_button
            // 
            this.m_user_calibration_pbl2_button.Name = "m_user_calibration_pbl2_button";
            this.m_user_calibration_pbl2_button.AutoSize = true;
            this.m_user_calibration_pbl2_button.Text = "PBL2 user calibration";
            this.m_user_calibration_pbl2_button.Click += new System.EventHandler(this.UserCalibrationPBL2Btn_Click);
            // 
            // m_user_receiver_box
            // 
            this.m_user_receiver_box.Name = "m_user_receiver_box";
            this.m_user_receiver_box.AutoSize = true;
            this.m_user_receiver_box.Text = "Receiver";
            // 
            // m_user_scope_box
            // 
            this.m_user_scope_box.Name = "m_user_scope_box";
            this.m_user_scope_box.AutoSize = true;
            this.m_user_scope_box.Text = "Scope";
            // 
            // m_measure_field_button
            // 
            this.m_measure_field_button.Name = "m_measure_field_button";
            this.m_measure_field_button.AutoSize = true;
            this.m_measure_field_button.Text = "Field measurement";
            this.m_measure_field_button.Click += new System.EventHandler(this.MeasureFieldBtn_Click);
            // 
            // m_quick_measure_box
            // 
            this.m_quick_measure_box.Name = "m_quick_measure_box";
            this.m_quick_measure_box.AutoSize = true;
            this.m_quick_measure_box.Text = "Quick";
            // 
            // m_field_report_button
            // 
            this.m_field_report_button.Name = "m_field_report_button";
            this.m_field_report_button.AutoSize = true;
            this.m_field_report_button.Text = "Field report";
            this.m_field_report_button.Click += new System.EventHandler(this.FieldReportBtn_Click);
            // 
            // m_information_box
            // 
            this.m_information_box.Name = "m_information_box";
            this.m_information_box.Multiline = true;
            this.m_information_box.ReadOnly = true;
            this.m_information_box.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_information_box.Size = new System.Drawing.Size(950, 330);
            // 
            // m_live_page
            // 
            this.m_live_page.Controls.Add(this.m_live_panel);
            this.m_live_page.Name = "m_live_page";
            this.m_live_page.Text = "Live reads and NVM";
            // 
            // m_live_panel
            // 
            this.m_live_panel.Controls.Add(this.m_io_extension_data_label);
            this.m_live_panel.Controls.Add(this.m_io_extension_data_box);
            this.m_live_panel.Controls.Add(this.m_io_extension_button);
            this.m_live_panel.Controls.Add(this.m_live_read_box);
            this.m_live_panel.Controls.Add(this.m_live_read_index_box);
            this.m_live_panel.Controls.Add(this.m_live_read_button);
            this.m_live_panel.Controls.Add(this.m_nvm_system_label);
            this.m_live_panel.Controls.Add(this.m_nvm_system_box);
            this.m_live_panel.Controls.Add(this.m_nvm_system_button);
            this.m_live_panel.Controls.Add(this.m_nvm_dongle_label);
            this.m_live_panel.Controls.Add(this.m_nvm_dongle_box);
            this.m_live_panel.Controls.Add(this.m_nvm_dongle_button);
            this.m_live_panel.Controls.Add(this.m_nvm_evaluation_label);
            this.m_live_panel.Controls.Add(this.m_nvm_evaluation_box);
            this.m_live_panel.Controls.Add(this.m_nvm_evaluation_button);
            this.m_live_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_live_panel.AutoScroll = true;
            this.m_live_panel.Name = "m_live_panel";
            this.m_live_panel.SetFlowBreak(this.m_io_extension_button, true);
            this.m_live_panel.SetFlowBreak(this.m_live_read_button, true);
            this.m_live_panel.SetFlowBreak(this.m_nvm_system_button, true);
            this.m_live_panel.SetFlowBreak(this.m_nvm_dongle_label, true);
            this.m_live_panel.SetFlowBreak(this.m_nvm_dongle_button, true);
            this.m_live_panel.SetFlowBreak(this.m_nvm_evaluation_button, true);
            // 
            // m_io_extension_data_label
            // 
            this.m_io_extension_data_label.Name = "m_io_extension_data_label";
            this.m_io_extension_data_label.AutoSize = true;
            this.m_io_extension_data_label.Text = "IO-extension data";
            this.m_io_extension_data_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_io_extension_data_box
            // 
            this.m_io_extension_data_box.Name = "m_io_extension_data_box";
            this.m_io_extension_data_box.Text = "Probit";
            this.m_io_extension_data_box.Width = 300;
            // 
            // m_io_extension_button
            // 
            this.m_io_extension_button.Name = "m_io_extension_button";
            this.m_io_extension_button.AutoSize = true;
            this.m_io_extension_button.Text = "IO-extension loopback";
            this.m_io_extension_button.Click += new System.EventHandler(this.IOExtensionBtn_Click);
            // 
            // m_live_read_box
            // 
            this.m_live_read_box.Name = "m_live_read_box";
            this.m_live_read_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_live_read_box.Width = 250;
            this.m_live_read_box.Items.AddRange(new object[] { "Digital in", "Analog in", "Scope data", "Receiver level", "Measure port used", "DUT power monitor", "Temperature" });
            this.m_live_read_box.SelectedIndex = 0;
            // 
            // m_live_read_index_box
            // 
            this.m_live_read_index_box.Name = "m_live_read_index_box";
            this.m_live_read_index_box.Maximum = 65535;
            // 
            // m_live_read_button
            // 
            this.m_live_read_button.Name = "m_live_read_button";
            this.m_live_read_button.AutoSize = true;
            this.m_live_read_button.Text = "Read";
            this.m_live_read_button.Click += new System.EventHandler(this.LiveReadBtn_Click);
            // 
            // m_nvm_system_label
            // 
            this.m_nvm_system_label.Name = "m_nvm_system_label";
            this.m_nvm_system_label.AutoSize = true;
            this.m_nvm_system_label.Text = "NVM system (year,month,day,id)";
            this.m_nvm_system_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_nvm_system_box
            // 
            this.m_nvm_system_box.Name = "m_nvm_system_box";
            this.m_nvm_system_box.Width = 300;
            // 
            // m_nvm_system_button
            // 
            this.m_nvm_system_button.Name = "m_nvm_system_button";
            this.m_nvm_system_button.AutoSize = true;
            this.m_nvm_system_button.Text = "Write";
            this.m_nvm_system_button.Click += new System.EventHandler(this.NVMSystemBtn_Click);
            // 
            // m_nvm_dongle_label
            // 
            this.m_nvm_dongle_label.Name = "m_nvm_dongle_label";
            this.m_nvm_dongle_label.AutoSize = true;
            this.m_nvm_dongle_label.Text = "NVM dongle (hardware type,ballasts,device types,function blocks,gear features,app controllers,inputs,instance types)";
            this.m_nvm_dongle_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_nvm_dongle_box
            // 
            this.m_nvm_dongle_box.Name = "m_nvm_dongle_box";
            this.m_nvm_dongle_box.Width = 300;
            // 
            // m_nvm_dongle_button
            // 
            this.m_nvm_dongle_button.Name = "m_nvm_dongle_button";
            this.m_nvm_dongle_button.AutoSize = true;
            this.m_nvm_dongle_button.Text = "Write";
            this.m_nvm_dongle_button.Click += new System.EventHandler(this.NVMDongleBtn_Click);
            // 
            // m_nvm_evaluation_label
            // 
            this.m_nvm_evaluation_label.Name = "m_nvm_evaluation_label";
            this.m_nvm_evaluation_label.AutoSize = true;
            this.m_nvm_evaluation_label.Text = "NVM evaluation (time,duration)";
            this.m_nvm_evaluation_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_nvm_evaluation_box
            // 
            this.m_nvm_evaluation_box.Name = "m_nvm_evaluation_box";
            this.m_nvm_evaluation_box.Width = 300;
            // 
            // m_nvm_evaluation_button
            // 
            this.m_nvm_evaluation_button.Name = "m_nvm_evaluation_button";
            this.m_nvm_evaluation_button.AutoSize = true;
            this.m_nvm_evaluation_button.Text = "Write";
            this.m_nvm_evaluation_button.Click += new System.EventHandler(this.NVMEvaluationBtn_Click);
            // 
            // m_firmware_page
            // 
            this.m_firmware_page.Controls.Add(this.m_firmware_panel);
            this.m_firmware_page.Name = "m_firmware_page";
            this.m_firmware_page.Text = "Firmware update";
            // 
            // m_firmware_panel
            // 
            this.m_firmware_panel.Controls.Add(this.m_firmware_file_label);
            this.m_firmware_panel.Controls.Add(this.m_firmware_file_box);
            this.m_firmware_panel.Controls.Add(this.m_firmware_file_button);
            this.m_firmware_panel.Controls.Add(this.m_update_start_button);
            this.m_firmware_panel.Controls.Add(this.m_update_abort_button);
            this.m_firmware_panel.Controls.Add(this.m_update_progress_bar);
            this.m_firmware_panel.Controls.Add(this.m_update_log_box);
            this.m_firmware_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_firmware_panel.AutoScroll = true;
            this.m_firmware_panel.Name = "m_firmware_panel";
            this.m_firmware_panel.SetFlowBreak(this.m_firmware_file_button, true);
            this.m_firmware_panel.SetFlowBreak(this.m_update_progress_bar, true);
            // 
            // m_firmware_file_label
            // 
            this.m_firmware_file_label.Name = "m_firmware_file_label";
            this.m_firmware_file_label.AutoSize = true;
            this.m_firmware_file_label.Text = "Firmware file";
            this.m_firmware_file_label.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            // 
            // m_firmware_file_box
            // 
            this.m_firmware_file_box.Name = "m_firmware_file_box";
            this.m_firmware_file_box.Width = 500;
            // 
            // m_firmware_file_button
            // 
            this.m_firmware_file_button.Name = "m_firmware_file_button";
            this.m_firmware_file_button.AutoSize = true;
            this.m_firmware_file_button.Text = "...";
            this.m_firmware_file_button.Click += new System.EventHandler(this.FirmwareFileBtn_Click);
            // 
            // m_update_start_button
            // 
            this.m_update_start_button.Name = "m_update_start_button";
            this.m_update_start_button.AutoSize = true;
            this.m_update_start_button.Text = "Start update";
            this.m_update_start_button.Click += new System.EventHandler(this.UpdateStartBtn_Click);
            // 
            // m_update_abort_button
            // 
            this.m_update_abort_button.Name = "m_update_abort_button";
            this.m_update_abort_button.AutoSize = true;
            this.m_update_abort_button.Text = "Abort";
            this.m_update_abort_button.Click += new System.EventHandler(this.UpdateAbortBtn_Click);
            // 
            // m_update_progress_bar
            // 
            this.m_update_progress_bar.Name = "m_update_progress_bar";
            this.m_update_progress_bar.Width = 300;
            // 
            // m_update_log_box
            // 
            this.m_update_log_box.Name = "m_update_log_box";
            this.m_update_log_box.Multiline = true;
            this.m_update_log_box.ReadOnly = true;
            this.m_update_log_box.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_update_log_box.Size = new System.Drawing.Size(950, 400);
            // 
            // m_output_box
            // 
            this.m_output_box.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_output_box.Multiline = true;
            this.m_output_box.ReadOnly = true;
            this.m_output_box.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_output_box.Height = 150;
            this.m_output_box.Name = "m_output_box";
            // 
            // m_refresh_timer
            // 
            this.m_refresh_timer.Enabled = true;
            this.m_refresh_timer.Interval = 500;
            this.m_refresh_timer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            // 
            // cMainForm
            // 
            this.ClientSize = new System.Drawing.Size(1000, 720);
            this.Controls.Add(this.m_tab_control);
            this.Controls.Add(this.m_output_box);
            this.Name = "cMainForm";
            this.Text = "Probit Calibrator";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.cMainForm_FormClosed);
        }

        #endregion

        private System.Windows.Forms.TabControl m_tab_control;
        private System.Windows.Forms.TabPage m_connection_page;
        private System.Windows.Forms.FlowLayoutPanel m_connection_panel;
        private System.Windows.Forms.Label m_probit_label;
        private System.Windows.Forms.ComboBox m_probit_box;
        private System.Windows.Forms.Button m_probit_list_button;
        private System.Windows.Forms.Button m_probit_connect_button;
        private System.Windows.Forms.Button m_probit_disconnect_button;
        private System.Windows.Forms.Label m_device_type_label;
        private System.Windows.Forms.Label m_ammeter_label;
        private System.Windows.Forms.ComboBox m_ammeter_box;
        private System.Windows.Forms.Button m_ammeter_list_button;
        private System.Windows.Forms.Button m_ammeter_connect_button;
        private System.Windows.Forms.Button m_ammeter_disconnect_button;
        private System.Windows.Forms.Label m_voltmeter_label;
        private System.Windows.Forms.ComboBox m_voltmeter_box;
        private System.Windows.Forms.Button m_voltmeter_list_button;
        private System.Windows.Forms.Button m_voltmeter_connect_button;
        private System.Windows.Forms.Button m_voltmeter_disconnect_button;
        private System.Windows.Forms.Label m_light_meter_label;
        private System.Windows.Forms.ComboBox m_light_meter_box;
        private System.Windows.Forms.Button m_light_meter_list_button;
        private System.Windows.Forms.Button m_light_meter_connect_button;
        private System.Windows.Forms.Button m_light_meter_disconnect_button;
        private System.Windows.Forms.Label m_scope_label;
        private System.Windows.Forms.ComboBox m_scope_box;
        private System.Windows.Forms.Button m_scope_list_button;
        private System.Windows.Forms.Button m_scope_connect_button;
        private System.Windows.Forms.Button m_scope_disconnect_button;
        private System.Windows.Forms.Label m_power_supply_label;
        private System.Windows.Forms.ComboBox m_power_supply_box;
        private System.Windows.Forms.Button m_power_supply_list_button;
        private System.Windows.Forms.Button m_power_supply_connect_button;
        private System.Windows.Forms.Button m_power_supply_disconnect_button;
        private System.Windows.Forms.Label m_rs232_adapter_label;
        private System.Windows.Forms.ComboBox m_rs232_adapter_box;
        private System.Windows.Forms.Button m_rs232_adapter_list_button;
        private System.Windows.Forms.Button m_rs232_adapter_connect_button;
        private System.Windows.Forms.Button m_rs232_adapter_disconnect_button;
        private System.Windows.Forms.TabPage m_settings_page;
        private System.Windows.Forms.FlowLayoutPanel m_settings_panel;
        private System.Windows.Forms.CheckBox m_automated_current_box;
        private System.Windows.Forms.CheckBox m_automated_voltage_box;
        private System.Windows.Forms.CheckBox m_automated_light_box;
        private System.Windows.Forms.CheckBox m_automated_scope_box;
        private System.Windows.Forms.CheckBox m_automated_power_supply_box;
        private System.Windows.Forms.Label m_pre_adjustment_loops_label;
        private System.Windows.Forms.NumericUpDown m_pre_adjustment_loops_box;
        private System.Windows.Forms.Label m_long_relaxation_voltage_label;
        private System.Windows.Forms.NumericUpDown m_long_relaxation_voltage_box;
        private System.Windows.Forms.Label m_relaxation_voltage_label;
        private System.Windows.Forms.NumericUpDown m_relaxation_voltage_box;
        private System.Windows.Forms.Label m_long_relaxation_current_label;
        private System.Windows.Forms.NumericUpDown m_long_relaxation_current_box;
        private System.Windows.Forms.Label m_relaxation_current_label;
        private System.Windows.Forms.NumericUpDown m_relaxation_current_box;
        private System.Windows.Forms.Label m_storing_path_label;
        private System.Windows.Forms.TextBox m_storing_path_box;
        private System.Windows.Forms.Button m_storing_path_button;
        private System.Windows.Forms.TabPage m_jobs_page;
        private System.Windows.Forms.FlowLayoutPanel m_jobs_panel;
        private System.Windows.Forms.Button m_request_information_button;
        private System.Windows.Forms.Button m_read_calibration_set_button;
        private System.Windows.Forms.Button m_reset_button;
        private System.Windows.Forms.Button m_reboot_button;
        private System.Windows.Forms.Button m_calibration_mode_on_button;
        private System.Windows.Forms.Button m_calibration_mode_off_button;
        private System.Windows.Forms.Button m_calibration_pbl1_button;
        private System.Windows.Forms.Button m_calibration_pbl2_button;
        private System.Windows.Forms.CheckBox m_do_calibration_box;
        private System.Windows.Forms.CheckBox m_do_calibration_bps_box;
        private System.Windows.Forms.CheckBox m_do_calibration_fet_box;
        private System.Windows.Forms.CheckBox m_do_calibration_opa_box;
        private System.Windows.Forms.CheckBox m_do_calibration_receiver_box;
        private System.Windows.Forms.CheckBox m_do_calibration_analog_box;
        private System.Windows.Forms.CheckBox m_do_calibration_scope_box;
        private System.Windows.Forms.CheckBox m_do_testing_box;
        private System.Windows.Forms.CheckBox m_transmitter_testing_only_box;
        private System.Windows.Forms.Button m_user_calibration_pbl2_button;
        private System.Windows.Forms.CheckBox m_user_receiver_box;
        private System.Windows.Forms.CheckBox m_user_scope_box;
        private System.Windows.Forms.Button m_measure_field_button;
        private System.Windows.Forms.CheckBox m_quick_measure_box;
        private System.Windows.Forms.Button m_field_report_button;
        private System.Windows.Forms.TextBox m_information_box;
        private System.Windows.Forms.TabPage m_live_page;
        private System.Windows.Forms.FlowLayoutPanel m_live_panel;
        private System.Windows.Forms.Label m_io_extension_data_label;
        private System.Windows.Forms.TextBox m_io_extension_data_box;
        private System.Windows.Forms.Button m_io_extension_button;
        private System.Windows.Forms.ComboBox m_live_read_box;
        private System.Windows.Forms.NumericUpDown m_live_read_index_box;
        private System.Windows.Forms.Button m_live_read_button;
        private System.Windows.Forms.Label m_nvm_system_label;
        private System.Windows.Forms.TextBox m_nvm_system_box;
        private System.Windows.Forms.Button m_nvm_system_button;
        private System.Windows.Forms.Label m_nvm_dongle_label;
        private System.Windows.Forms.TextBox m_nvm_dongle_box;
        private System.Windows.Forms.Button m_nvm_dongle_button;
        private System.Windows.Forms.Label m_nvm_evaluation_label;
        private System.Windows.Forms.TextBox m_nvm_evaluation_box;
        private System.Windows.Forms.Button m_nvm_evaluation_button;
        private System.Windows.Forms.TabPage m_firmware_page;
        private System.Windows.Forms.FlowLayoutPanel m_firmware_panel;
        private System.Windows.Forms.Label m_firmware_file_label;
        private System.Windows.Forms.TextBox m_firmware_file_box;
        private System.Windows.Forms.Button m_firmware_file_button;
        private System.Windows.Forms.Button m_update_start_button;
        private System.Windows.Forms.Button m_update_abort_button;
        private System.Windows.Forms.ProgressBar m_update_progress_bar;
        private System.Windows.Forms.TextBox m_update_log_box;
        private System.Windows.Forms.TextBox m_output_box;
        private System.Windows.Forms.Timer m_refresh_timer;
    }
}
