/*
 * Holds an overall status and the list of ERP items with their own status. Errors is not
 * initialised and stays null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace PRIBEREN.Model
{
    public class ValidationResult
    {
        public ResultStatus Status { get; set; }

        public List<Tuple<IERPItem, ResultStatus>> Errors { get; set; }
    }
}
