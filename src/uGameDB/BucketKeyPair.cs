/*
 * Pairs a bucket with a key and gives the pair value equality: two pairs match when their buckets'
 * ToString results and their keys are equal. Separate Bucket instances with the same type and name
 * therefore compare equal.
 */
using System;

namespace uGameDB
{
	public class BucketKeyPair : IEquatable<BucketKeyPair>
	{
		private Bucket bucket_;
		private string key_;

		public BucketKeyPair(Bucket bucket, string key)
		{
			if (bucket == null)
				throw new ArgumentNullException("bucket");
			if (key == null)
				throw new ArgumentNullException("key");
			this.bucket = bucket;
			this.key = key;
		}

		public Bucket bucket
		{
			get { return bucket_; }
			set { bucket_ = value; }
		}

		public string key
		{
			get { return key_; }
			set { key_ = value; }
		}

		public override bool Equals(object obj)
		{
			if (obj is BucketKeyPair)
				return Equals((BucketKeyPair)obj);
			else
				return base.Equals(obj);
		}

		public bool Equals(BucketKeyPair obj)
		{
			return obj != null && bucket.ToString() == obj.bucket.ToString() && key == obj.key;
		}

		public override int GetHashCode()
		{
			// XOR of the two string hashes, consistent with Equals because both use the same
			// strings.
			return bucket.ToString().GetHashCode() ^ key.GetHashCode();
		}
	}
}
