// Stand-in for Microsoft.Xaml.Behaviors.Media.PlaySoundAction (package Microsoft.Xaml.Behaviors.Wpf, not served here).
using System;
using System.Windows.Media;

namespace Microsoft.Xaml.Behaviors.Media
{
    /// <summary>Plays the sound file at Source when its trigger fires.</summary>
    public class PlaySoundAction : TriggerAction
    {
        // Kept in a field so the player is not collected while the sound plays.
        private MediaPlayer _player;

        public Uri Source { get; set; }

        protected internal override void Invoke(object parameter)
        {
            if (Source == null)
            {
                return;
            }
            _player = new MediaPlayer();
            _player.Open(Source);
            _player.Play();
        }
    }
}
