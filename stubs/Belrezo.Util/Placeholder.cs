namespace Belrezo.Util.Helpers { internal class Placeholder {} }
