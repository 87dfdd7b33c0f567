/*
 * A single shared browser context with no lambda evaluator; the private constructor leaves
 * Instance as the only object.
 */
namespace CefSharpServer
{
    public class DummyBrowserContext : IBrowserContext
    {
        public static readonly IBrowserContext Instance = new DummyBrowserContext();

        public ILambdaEvaluator LambdaEvaluator => null;

        private DummyBrowserContext() { }
    }
}
