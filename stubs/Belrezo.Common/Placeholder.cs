namespace Belrezo.Common.Objects { internal class Placeholder {} }
