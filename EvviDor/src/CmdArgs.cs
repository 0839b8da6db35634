/*
 * The command line the app was started with: "<category value>" or BPALLFEEDS (all feeds) names
 * the category to update at start-up, and an optional "autoexit" closes the app when that update
 * is done. Without arguments the category is CategoryNull: a normal start.
 */
using System;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor
{
    public class CmdArgs
    {
        private const string AllFeedsArgument = "BPALLFEEDS";
        private const string AutoExitArgument = "autoexit";

        private FeedCategory _CategoryToUpdate = CategoryManager.CategoryNull;
        private bool _ExitAfterUpdate;

        public CmdArgs()
        {
        }

        public CmdArgs(string[] args)
        {
            if (args == null || args.Length == 0)
                return;

            _CategoryToUpdate = String.Compare(args[0], AllFeedsArgument, StringComparison.InvariantCultureIgnoreCase) == 0
                                    ? CategoryManager.AllFeeds
                                    : CategoryManager.GetCategoryByValue(args[0]);
            _ExitAfterUpdate = args.Length > 1 && String.Compare(args[1], AutoExitArgument, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public FeedCategory CategoryToUpdate
        {
            get { return _CategoryToUpdate; }
        }

        public bool ExitAfterUpdate
        {
            get { return _ExitAfterUpdate; }
        }
    }
}
