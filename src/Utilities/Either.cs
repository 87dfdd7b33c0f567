using System;

namespace Utilities
{
    /// <summary>
    /// Holds either a left or a right value.
    /// </summary>
    public class Either<L, R>
    {
        private readonly bool IsLeft;
        private readonly L Left;
        private readonly R Right;

        public Either(L left)
        {
            IsLeft = true;
            Left = left;
        }

        public Either(R right)
        {
            Right = right;
        }

        public static implicit operator Either<L, R>(L left) => new Either<L, R>(left);
        public static implicit operator Either<L, R>(R right) => new Either<L, R>(right);

        /// <summary>
        /// Runs the action when the left value is held.
        /// </summary>
        public Else Do(Action<L> action)
        {
            if (IsLeft)
                action(Left);
            return new Else(this);
        }

        public class Else
        {
            private readonly Either<L, R> Parent;

            public Else(Either<L, R> parent)
            {
                Parent = parent;
            }

            /// <summary>
            /// Runs the action when the right value is held.
            /// </summary>
            public void ElseDo(Action<R> action)
            {
                if (!Parent.IsLeft)
                    action(Parent.Right);
            }
        }
    }
}
