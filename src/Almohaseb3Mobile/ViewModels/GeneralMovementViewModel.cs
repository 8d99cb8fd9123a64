using Almohaseb3Mobile.Models;
using System.Collections.ObjectModel;

namespace Almohaseb3Mobile.ViewModels
{
    public class GeneralMovementViewModel : BaseViewModel
    {
        ObservableCollection<GeneralMovement> generalMovements;
        public ObservableCollection<GeneralMovement> GeneralMovements
        {
             get => generalMovements;
            set => SetProperty(ref generalMovements, value);
        }

        // Money is summed as decimal, so amounts with cents add up exactly.
        decimal sumValues;
        decimal sumPaid;
        decimal sumDiscount;

        /// <summary>
        /// Sums every movement of every group and passes the three totals to the totals page as
        /// strings.
        /// </summary>
        protected override void OnLoadCommandExecute()
        {
            GeneralMovements = OperationsPage.Instance.GeneralMovements;

            foreach (GeneralMovement group in GeneralMovements)
            {
                foreach (var movement in group.Movements)
                {
                    // decimal.Parse throws on null or non-numeric text, and it reads numbers using
                    // the current culture.
                    sumValues += decimal.Parse(movement.Value);
                    sumPaid += decimal.Parse(movement.Paid);
                    sumDiscount += decimal.Parse(movement.Discount);
                }   
            }
            MovementsGeneralTotalPage.Instance.SetTotals(sumValues.ToString(), sumPaid.ToString(), sumDiscount.ToString());
        }
    }
}
