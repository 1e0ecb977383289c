using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace ActionRunner
{
    public static class ExtensionMethods
    {
        private static readonly Action EmptyDelegate = delegate { };

        /// <summary>
        /// Runs an empty delegate at Render priority, so a change to the element shows at once.
        /// </summary>
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        /// <summary>
        /// The largest stored id plus one, or 1 when the set is empty.
        /// </summary>
        public static int NextId<T>(this IQueryable<T> source, Expression<Func<T, int>> id)
        {
            return source.Select(id).OrderByDescending(i => i).FirstOrDefault() + 1;
        }
    }
}
