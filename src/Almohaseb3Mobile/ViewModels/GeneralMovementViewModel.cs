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

        float sumValues;
        float sumPaid;
        float sumDiscount;

        /// <summary>
        /// Sums every movement of every group and passes the three totals to the totals page as
        /// strings.
        /// </summary>
        protected override void OnLoadCommandExecute()
        {
            GeneralMovements = OperationsPage.Instance.GeneralMovements;

            foreach (GeneralMovement i in GeneralMovements)
            {
                foreach (var v in i.Movements)
                {
                    // float.Parse throws on null or non-numeric text, and it reads numbers using
                    // the current culture.
                    sumValues += float.Parse(v.Value);
                    sumPaid += float.Parse(v.Paid);
                    sumDiscount += float.Parse(v.Discount);
                }   
            }
            MovementsGeneralTotalPage.Instance.SetTotals(sumValues.ToString(), sumPaid.ToString(), sumDiscount.ToString());
        }
    }
}
