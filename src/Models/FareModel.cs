/*
 * Plain fare record whose description setter removes a fixed prefix.
 */
using System;

namespace WeltaTix.Models
{
    public class FareModel
    {

        private string description;
        public string Description
        {
            get => description; 
            // Removes every occurrence of the prefix; a null value throws NullReferenceException.
            set => description = value.Replace("Only Railpass - ", "");
        }

        public double Amount { get; set; }

        public double Saving { get; set; }

        public FormattedString SaveSummary { get; set; }

        public string Info { get; set; }
    }
}
