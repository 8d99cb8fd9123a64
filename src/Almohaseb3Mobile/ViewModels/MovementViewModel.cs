/*
 * Wraps one MovementModel for display, exposing its CustomerName and the model itself; both read
 * the stored reference, so a null movement fails on first read.
 */
using Almohaseb3Mobile.Models;

namespace Almohaseb3Mobile.ViewModels
{
    public class MovementViewModel
    {
        RemoteBusinessManager.Models.MovementModel _movement;

        public MovementViewModel(RemoteBusinessManager.Models.MovementModel movement)
        {
            _movement = movement;
        }
        public string CustomerName => _movement.CustomerName;
        public RemoteBusinessManager.Models.MovementModel Movement => _movement;


    }
}
