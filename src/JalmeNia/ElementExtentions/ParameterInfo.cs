namespace JalmeNia.ElementExtentions {
	/// <summary>
	/// A parameter offered as a grid column (saved as XML in the user's selection of columns).
	/// </summary>
	public class ParameterInfo {
		public string Name { get; set; }
		public bool IsTypeParameter { get; set; }
		/// <summary>Column caption; blank shows the name.</summary>
		public string Caption { get; set; }

		public ParameterInfo() {
		}

		public ParameterInfo(string name, bool isTypeParameter, string caption) {
			Name = name;
			IsTypeParameter = isTypeParameter;
			Caption = caption;
		}

		public static ParameterInfo GetMarkParameterInfo() {
			return new ParameterInfo("Mark", false, "");
		}
	}
}
