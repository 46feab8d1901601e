using Newtonsoft.Json.Linq;
using SensorShared.ScreenStates;
using System.Drawing;

namespace SensorShared.GameManagement
{
    /// <summary>
    /// Interface for implementing a game.
    /// </summary>
    public interface IGame
    {
        /// <summary>
        /// This method is called when the client requires the game the be active.
        /// </summary>
        void OnActivationRequired();

        /// <summary>
        /// This method is called after activation and when the game is found and the first image is captured 
        /// </summary>        
        void OnSensorActivated();

        /// <summary>
        /// This method is called when the game is initialized.        
        /// </summary>
        void OnInit();

        /// <summary>
        /// This methode is called on start of the game.
        /// </summary>
        void OnGameStart();

        /// <summary>
        /// This method is called at the end the end of the game and
        /// is used to clean up and reset the game.
        /// </summary>
        void OnGameEnd();

        /// <summary>
        /// Called for a single tick.
        /// A tick is called every time the screen is captures: depending on the client version, this will occuring at appx 30FPS.
        /// If true is returned, then the screen was used.
        /// If false is returned, then the next screen will be returned at once.
        /// </summary>
        /// <param name="bitmap">The current screen</param>
        /// <param name="didFindWindow">true if the game was found, false if the screen is full, since no window found.</param>
        /// <returns>if the screen was used or not</returns>
        bool DoTick(Bitmap bitmap, bool didFindWindow);

        /// <summary>
        /// If the name appears on the top of the game window, then it can be captured.
        /// If the window name appears elsewhere, then the process name app have to be provided ad well.
        /// If only the process is provided, then it is assumed that the prosses has only one window.
        /// Only provide the name, if no other app/game is similare or if it is full screen.
        /// </summary>
        string WindowName { get; }

        /// <summary>
        /// The name of the process running the game.
        /// See Window for more information.
        /// </summary>
        string ProcessName { get; }

        /// <summary>
        /// The name of the game.
        /// This name can be whatever the game-developer wants 
        /// and is used for debugging purpose on the management client.
        /// The name will appear in the overlay on the management client.
        /// </summary>
        string GameName { get; }

        /// <summary>
        /// Called when a test operation is requested from the GamePenal.
        /// The returned Status of the Json must be set with the SetStatus class, to notify the operator of succsess or failure.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="json"></param>
        void OnTestControl(string type, JObject json);

        /// <summary>
        /// This string is will be shown as an overlay on the management client.
        /// </summary>
        /// <returns></returns>
        string GetFullDebugString();

        /// <summary>
        /// Tells you if the game is currently running (doesn't mean activated, im loading screena or actually doing something)
        /// </summary>
        bool IsRunning { set; get; }
    }
}
