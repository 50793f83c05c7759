using System;
using Tesserae;

namespace Mosaik.Helpers
{
	/// <summary>
	/// Utility class for managing Vectors represented as ReadOnlyArray
	/// </summary>
	public static class VectorMath
	{
		/// <summary>
		/// Normalise a vector to have a magnitude of 1
		/// </summary>
		/// <param name="vector">A Vector</param>
		/// <returns>A new Vector with a magnitude of 1</returns>
		public static ReadOnlyArray<float> Normalize(this ReadOnlyArray<float> vector)
		{
			var dot = vector.DotProduct(vector);
			// A zero vector has no direction; it is returned as is to avoid dividing by zero.
			if (dot == 0) return vector;

			// Multiplies by the reciprocal of the length, e.g. for (3,4) the dot is 25, so the
			// factor is 0.2 and the result is (0.6,0.8).
			var mag = (float)(1 / Math.Sqrt(dot));

			return vector.Multiply(mag);
		}

		/// <summary>
		/// Multiply each value in the vector by a factor
		/// </summary>
		/// <param name="vector">A Vector</param>
		/// <param name="factor">The factor by which to mutliply the Vector</param>
		/// <returns>A new, scaled Vector</returns>
		public static ReadOnlyArray<float> Multiply(this ReadOnlyArray<float> vector, float factor)
		{
			// Writes into a new array, so the input vector is never changed.
			var arr = new float[vector.Length];

			for (var i = 0; i < vector.Length; i++)
				arr[i] = vector[i] * factor;

			return arr;
		}
		
		/// <summary>
		/// Returns the magnitude (length in Euclidian space) of this vector
		/// </summary>
		/// <param name="vec">A Vector</param>
		/// <returns>The Magnitude of the Vector</returns>
		public static float Magnitude(this ReadOnlyArray<float> vec) => (float)Math.Sqrt(vec.DotProduct(vec));

		/// <summary>
		/// Calculate the dot product of two vectors, i.e. the measure of how 
		/// correlated two vectors are
		/// </summary>
		/// <param name="lhs">One Vector</param>
		/// <param name="rhs">The other Vector</param>
		/// <returns>The Dot Product, or a measure of similarity of the two vectors</returns>
		/// <exception cref="ArgumentException"></exception>
		public static float DotProduct(this ReadOnlyArray<float> lhs, ReadOnlyArray<float> rhs)
		{
			// Vectors of different length are rejected, so Normalize and Magnitude always pass
			// because they dot a vector with itself.
			if (lhs.Length != rhs.Length)
				throw new ArgumentException("lhs and rhs must be arrays with the same length");

			float sum = 0;

			for (var i = 0; i < lhs.Length; i++)
				sum += (lhs[i] * rhs[i]);

			return sum;
		}
	}
}
