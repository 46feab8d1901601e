using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using PUBGSensor.Amplitude;
using PUBGSensor.net;
using SensorShared;
using SensorShared.SensorId;

namespace SensorCore
{
    /// <summary>
    /// Starts the sensor: loads its config and id, sends the start events and shows the window that
    /// activates the sensor.
    /// </summary>
    public class MainApplication
    {
        /// <summary>
        /// Wait between two activation checks.
        /// </summary>
        private const int ActivationPollIntervalInMs = 3000;

        [STAThread]
        public static void Main()
        {
            // Start runs before the window exists, so config, id and analytics are ready by the
            // time Load calls Activate.
            Start();
            Application.EnableVisualStyles();
            Application.Run(CreateWindow());
        }

        public static void Start()
        {
            // Set first: the analytics init and the first-start check below read DeviceId,
            // IsFirstStart and EnableAutoStart from this instance.
            AppDataConfig.Instance = new AppDataConfig();
            SensorIdManager.Instance.Init();
            SensorAmplitude.Init(ReleaseSettings.AmplitudeApiKey, AppDataConfig.Instance.DeviceId);
            // The installed event goes out only on a first start, and before the start event.
            if (AppDataConfig.Instance.IsFirstStart)
            {
                SensorAmplitude.SensorInstalled(AppDataConfig.Instance.EnableAutoStart);
            }
            SensorAmplitude.SensorStart();
        }

        private static Form CreateWindow()
        {
            var form = new Form {Text = VersionHelper.FullTitle, ClientSize = new Size(420, 160)};
            var label = new Label {Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter};
            var cancel = new Button {Text = "Cancel", Dock = DockStyle.Bottom, Visible = false};
            cancel.Click += (sender, args) =>
            {
                SensorAmplitude.SensorActivationCanceled();
                form.Close();
            };
            form.Controls.Add(label);
            form.Controls.Add(cancel);
            // Cancel shows only while activation is pending. It is hidden again after Activate
            // returns, unless the window was closed while awaiting.
            form.Load += async (sender, args) =>
            {
                cancel.Visible = SensorIdManager.Instance.RequiresActivation;
                await Activate(text => label.Text = text, () => form.IsDisposed);
                if (!form.IsDisposed)
                {
                    cancel.Visible = false;
                }
            };
            return form;
        }

        /// <summary>
        /// Registers the sensor and asks every few seconds whether the user has activated it on the
        /// website, until it is or isClosed says the window is gone. An activated sensor is shown at
        /// once.
        /// </summary>
        public static async Task Activate(Action<string> show, Func<bool> isClosed)
        {
            if (SensorIdManager.Instance.RequiresActivation)
            {
                SensorIdData created;
                try
                {
                    created = await SensorNetwork.CreateSensor();
                }
                catch (Exception e)
                {
                    Logging.Error("could not register the sensor", e);
                    show("Could not register the sensor with the server.");
                    // Nothing is polled after a failed registration; the window keeps only this
                    // error text.
                    return;
                }

                // The new id is stored before polling, and stays stored even if the window closes
                // before activation.
                SensorIdManager.SensorId = created;
                show("Enter the code " + created.Digits + " on " + SensorNetwork.VersionBase);
                SensorIdData activated;
                // A null reply means not activated yet. The first check runs at once. The window
                // is checked only after each wait, so closing it ends the loop within about one
                // interval.
                while ((activated = await SensorNetwork.IsSensorActivated()) == null)
                {
                    await Task.Delay(ActivationPollIntervalInMs);
                    if (isClosed())
                    {
                        // SetActivated is never reached on this path.
                        return;
                    }
                }

                // The code from registration is copied onto the activated id, so the code shown
                // below is the one the user entered.
                activated.Digits = created.Digits;
                SensorIdManager.Instance.SetActivated(activated);
            }

            // Reached with an id that was already activated or was just activated; the newline
            // puts the account on its own line.
            show("Sensor code: " + SensorIdManager.SensorId.Digits + "\nAccount: " + SensorIdManager.GetAccountId());
        }

        public static void ShowErrorMessageBox(string message)
        {
            MessageBox.Show(message, VersionHelper.FullTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
