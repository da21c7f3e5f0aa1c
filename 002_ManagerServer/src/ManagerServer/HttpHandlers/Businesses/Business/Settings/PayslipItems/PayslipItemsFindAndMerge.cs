/*
 * Merges payslip items that share a name, separately for earnings, deduction and contribution
 * items, then redirects to the payslip items list. For each name used by more than one item of a
 * kind, the first item is kept and every payslip line that points at another item in that group is
 * repointed to it. The extra items are removed only after the payslips are rewritten, so no
 * payslip is left referring to a deleted key.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PayslipItems
{
    using Manager;
    using Manager.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Roled(RoleNames.Administrator)]
    internal sealed class PayslipItemsFindAndMerge : HtmlResource
    {
        public override void Get()
        {
            // Blank or whitespace names are skipped, and names are compared exactly, so "Bonus"
            // and "bonus" stay separate. E.g. three items named Bonus with keys A, B, C in the
            // order Objects.Get yields them: A is kept, lines on B or C become A, and B and C are
            // removed.
            foreach (var earningsItems in Objects
                .Get(FileID.Value)
                .OfType<PayslipEarningsItem>()
                .Where(x => !String.IsNullOrWhiteSpace(x.Name))
                .GroupBy(x => x.Name)
                .Where(x => x.Count() > 1))
            {
                var keysToRemove = new HashSet<Guid>(earningsItems.Skip(1).Select(x => x.Key));
                var keyToRetain = earningsItems.First().Key;

                // ToArray fixes the set of payslips before any Put, so the loop runs over a copy
                // taken before anything is written back.
                foreach (var instance in Objects.Get(FileID.Value).OfType<Payslip>().ToArray())
                {
                    if (instance.Earnings != null)
                    {
                        var earningsItemIsRemoved = false;
                        foreach (var earned in instance.Earnings)
                        {
                            if (earned.Item != null && keysToRemove.Contains(earned.Item.Value))
                            {
                                earned.Item = keyToRetain;
                                earningsItemIsRemoved = true;
                            }
                        }
                        // A payslip is written back only when one of its lines was repointed, so
                        // untouched payslips are not saved again.
                        if (earningsItemIsRemoved)
                        {
                            Objects.Put(FileID.Value, instance);
                        }
                    }
                }

                // Removal comes after every payslip has been repointed; if it came first, payslip
                // lines would still hold the removed keys.
                foreach (var keyToRemove in keysToRemove)
                {
                    Objects.Remove(FileID.Value, keyToRemove);
                }
            }

            foreach (var deductionItems in Objects
                .Get(FileID.Value)
                .OfType<PayslipDeductionItem>()
                .Where(x => !String.IsNullOrWhiteSpace(x.Name))
                .GroupBy(x => x.Name)
                .Where(x => x.Count() > 1))
            {
                var keysToRemove = new HashSet<Guid>(deductionItems.Skip(1).Select(x => x.Key));
                var keyToRetain = deductionItems.First().Key;

                // The same merge as for earnings, applied to deduction lines and deduction items.
                foreach (var instance in Objects.Get(FileID.Value).OfType<Payslip>().ToArray())
                {
                    if (instance.Deductions != null)
                    {
                        var deductionItemIsRemoved = false;
                        foreach (var deduction in instance.Deductions)
                        {
                            if (deduction.Item != null && keysToRemove.Contains(deduction.Item.Value))
                            {
                                deduction.Item = keyToRetain;
                                deductionItemIsRemoved = true;
                            }
                        }
                        if (deductionItemIsRemoved)
                        {
                            Objects.Put(FileID.Value, instance);
                        }
                    }
                }

                foreach (var keyToRemove in keysToRemove)
                {
                    Objects.Remove(FileID.Value, keyToRemove);
                }
            }

            foreach (var contributionItems in Objects
                .Get(FileID.Value)
                .OfType<PayslipContributionItem>()
                .Where(x => !String.IsNullOrWhiteSpace(x.Name))
                .GroupBy(x => x.Name)
                .Where(x => x.Count() > 1))
            {
                var keysToRemove = new HashSet<Guid>(contributionItems.Skip(1).Select(x => x.Key));
                var keyToRetain = contributionItems.First().Key;

                // The same merge again, for contribution lines and contribution items.
                foreach (var instance in Objects.Get(FileID.Value).OfType<Payslip>().ToArray())
                {
                    if (instance.Contributions != null)
                    {
                        var contributionItemIsRemoved = false;
                        foreach (var contribution in instance.Contributions)
                        {
                            if (contribution.Item != null && keysToRemove.Contains(contribution.Item.Value))
                            {
                                contribution.Item = keyToRetain;
                                contributionItemIsRemoved = true;
                            }
                        }
                        if (contributionItemIsRemoved)
                        {
                            Objects.Put(FileID.Value, instance);
                        }
                    }
                }

                foreach (var keyToRemove in keysToRemove)
                {
                    Objects.Remove(FileID.Value, keyToRemove);
                }
            }
            // Sends the browser to the payslip items list for the same file once all three merges
            // are done.
            Response.RedirectLocation = new PayslipItems { FileID = FileID }.ToUrl();
        }
    }
}
