using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using MELTALIX.Enhancer.DllLoader;
using MELTALIX.Enhancer.XMLParser;

namespace MELTALIX.Enhancer.Shapes
{
	public class BoundingBox3DBuilder
	{
		private int _CamHeight;
		private bool _isFishEye;
		private string _ModuleName;
		private int _ORGHeight;
		private int _ORGWidth;
		private double _RollAngle;
		private double _TiltAngle;
		private double _ZoomPos;
		private double[,] _M1;
		private double[] _D1;
		private bool _isCylindStitch;
		private List<double[,]> _Cam3DToLens3D;
		private int _Cx;
		private int _Cy;
		private int _F;
		private double[] _K;
		private List<double[,]> _Lens2DToStream;
		private double _R;
		private double _Scale;
		private string _json;
		private LibvcaWrapper _libvcaWrapper;

		private int _Id;
		private Point3D _Centroid;
		private Point3D _Origin;
		private int _Height;
		private int _Speed = -1;
		private List<MetaDataObjectRuleAttribute> _attributes;

		private System.Drawing.Size _displaySize;
		private Color _color;

		private List<Shape> _shapes = new List<Shape>();
		private System.Drawing.PointF[] _points = new System.Drawing.PointF[8];
		private List<int> _durations = new List<int>();
		private System.Drawing.PointF _origin;
		private System.Drawing.PointF _peak;

		/// <summary>
		/// Sets the JSON string.
		/// </summary>
		/// <value>
		/// The JSON string to set.
		/// </value>
		public string JSON { set => _json = value; }

		/// <summary>
		/// Sets the LibvcaWrapper instance.
		/// </summary>
		public LibvcaWrapper Libvca { set => _libvcaWrapper = value; }

		/// <summary>
		/// Gets or sets the camera height.
		/// </summary>
		public int CamHeight { get => _CamHeight; set => _CamHeight = value; }

		/// <summary>
		/// Gets or sets a value indicating whether the lens is a fisheye lens.
		/// </summary>
		public bool IsFishEye { get => _isFishEye; set => _isFishEye = value; }

		/// <summary>
		/// Gets or sets the name of the module.
		/// </summary>
		public string ModuleName { get => _ModuleName; set => _ModuleName = value; }

		/// <summary>
		/// Gets or sets the height of the original image.
		/// </summary>
		public int ORGHeight { get => _ORGHeight; set => _ORGHeight = value; }

		/// <summary>
		/// Gets or sets the width of the original image.
		/// </summary>
		public int ORGWidth { get => _ORGWidth; set => _ORGWidth = value; }

		/// <summary>
		/// Gets or sets the roll angle.
		/// </summary>
		public double RollAngle { get => _RollAngle; set => _RollAngle = value; }

		/// <summary>
		/// Gets or sets the tilt angle.
		/// </summary>
		public double TiltAngle { get => _TiltAngle; set => _TiltAngle = value; }

		/// <summary>
		/// Gets or sets the zoom position.
		/// </summary>
		public double ZoomPos { get => _ZoomPos; set => _ZoomPos = value; }

		/// <summary>
		/// Gets or sets the M1 matrix.
		/// </summary>
		public double[,] M1
		{
			get { return _M1; }
			set { _M1 = value; }
		}

		/// <summary>
		/// Sets the values of the M1 matrix based on the provided coordinates and scaling factors.
		/// </summary>
		/// <param name="cx">The x-coordinate of the center.</param>
		/// <param name="cy">The y-coordinate of the center.</param>
		/// <param name="fx">The scaling factor in the x-direction.</param>
		/// <param name="fy">The scaling factor in the y-direction.</param>
		public void SetM1(int cx, int cy, double fx, double fy)
		{
			_M1 = new double[,] { { fx, 0, cx }, { 0, fy, cy }, { 0, 0, 1 } };
		}

		/// <summary>
		/// Gets or sets the D1 value.
		/// </summary>
		public double[] D1
		{
			get { return _D1; }
			set { _D1 = value; }
		}

		/// <summary>
		/// Sets the D1 array with the specified values.
		/// </summary>
		/// <param name="k1">The value for k1.</param>
		/// <param name="k2">The value for k2.</param>
		/// <param name="k3">The value for k3.</param>
		/// <param name="k4">The value for k4.</param>
		/// <param name="k5">The default value for k5 is 0.</param>
		/// <param name="k6">The default value for k6 is 0.</param>
		/// <param name="k7">The default value for k7 is 0.</param>
		/// <param name="k8">The default value for k8 is 0.</param>
		/// <param name="k9">The default value for k9 is 0.</param>
		/// <param name="k10">The default value for k10 is 0.</param>
		/// <param name="k11">The default value for k11 is 0.</param>
		/// <param name="k12">The default value for k12 is 0.</param>
		/// <param name="k13">The default value for k13 is 0.</param>
		/// <param name="k14">The default value for k14 is 0.</param>
		public void SetD1(double k1, double k2, double k3, double k4, double k5 = 0, double k6 = 0, double k7 = 0, double k8 = 0, double k9 = 0, double k10 = 0, double k11 = 0, double k12 = 0, double k13 = 0, double k14 = 0
		)
		{
			_D1 = new double[] { k1, k2, k3, k4, k5, k6, k7, k8, k9, k10, k11, k12, k13, k14 };
		}

		/// <summary>
		/// Gets or sets a value indicating whether the lens is a cylindrical stitch.
		/// </summary>
		public bool IsCylindStitch { get => _isCylindStitch; set => _isCylindStitch = value; }

		/// <summary>
		/// Gets or sets the camera 3D to lens 3D transformation matrix.
		/// </summary>
		public List<double[,]> Cam3DToLens3D { get => _Cam3DToLens3D; set => _Cam3DToLens3D = value; }

		/// <summary>
		/// Gets or sets the X coordinate of the center.
		/// </summary>
		public int Cx { get => _Cx; set => _Cx = value; }

		/// <summary>
		/// Gets or sets the Y coordinate of the center.
		/// </summary>
		public int Cy { get => _Cy; set => _Cy = value; }

		/// <summary>
		/// Gets or sets the focal length.
		/// </summary>
		public int F { get => _F; set => _F = value; }

		/// <summary>
		/// Gets or sets the K coefficients.
		/// </summary>
		public double[] K { get => _K; set => _K = value; }

		/// <summary>
		/// Gets or sets the lens 2D to stream transformation matrix.
		/// </summary>
		public List<double[,]> Lens2DToStream { get => _Lens2DToStream; set => _Lens2DToStream = value; }

		/// <summary>
		/// Gets or sets the radius.
		/// </summary>
		public double R { get => _R; set => _R = value; }

		/// <summary>
		/// Gets or sets the scale.
		/// </summary>
		public double Scale { get => _Scale; set => _Scale = value; }

		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
		public int ID { get => _Id; set => _Id = value; }

		/// <summary>
		/// Gets or sets the centroid.
		/// </summary>
		public Point3D Centroid { get => _Centroid; set => _Centroid = value; }

		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		public int Height { get => _Height; set => _Height = value; }

		/// <summary>
		/// Sets the attributes.
		/// </summary>
		public List<MetaDataObjectRuleAttribute> Attributes { set => _attributes = value; }

		/// <summary>
		/// Gets or sets the speed.
		/// </summary>
		public int Speed { get => _Speed; set => _Speed = value; }

		/// <summary>
		/// Gets or sets the origin.
		/// </summary>
		public Point3D Origin { get => _Origin; set => _Origin = value; }

		/// <summary>
		/// Gets or sets the display size.
		/// </summary>
		public System.Drawing.Size DisplaySize { get => _displaySize; set => _displaySize = value; }

		/// <summary>
		/// Gets or sets the display color.
		/// </summary>
		public Color DisplayColor { get => _color; set => _color = value; }

		/// <summary>
		/// Gets the list of shapes.
		/// </summary>
		public List<Shape> Shapes => new(_shapes);

		/// <summary>
		/// Gets the origin point.
		/// </summary>
		public System.Drawing.PointF origin => _origin;

		/// <summary>
		/// Gets the peak point.
		/// </summary>
		public System.Drawing.PointF Peak => _peak;

		/// <summary>
		/// Gets the array of PointF objects representing the points in the 3D bounding box.
		/// </summary>
		public List<System.Drawing.PointF> Points => new(_points);

		/// <summary>
		/// Gets the durations of the metadata object rule attributes.
		/// </summary>
		public List<int> Durations => new(_durations);

		/// <summary>
		/// Builds the 3D bounding box by projecting its points onto the image plane.
		/// </summary>
		/// <returns>True if the build is successful, otherwise false.</returns>
		public bool Build()
		{
			bool result = BuildPointsByLibvca();

			// Build durations
			_durations.Clear();
			if (_attributes != null)
			{
				foreach (MetaDataObjectRuleAttribute attribute in _attributes)
				{
					_durations.Add(attribute.ObjDuration);
				}
			}

			return result;
		}

		/// <summary>
		/// Builds the points of the bounding box by calling the libvca wrapper.
		/// </summary>
		/// <returns>True if the points are successfully built, otherwise false.</returns>
		private bool BuildPointsByLibvca()
		{
			// GUARD CLAUSE
			if (_libvcaWrapper == null || _json == null)
			{
				return false;
			}
			if (!_libvcaWrapper.SetProject(_json))
			{
				return false;
			}

			Func<Point3D, System.Drawing.PointF> GetPoint = (pointObject) => _libvcaWrapper.GetProjectedPoint2D((int)pointObject.X, (int)pointObject.Y, (int)pointObject.Z);
			Func<Point3D, System.Drawing.PointF[]> GetBoundingBox = (pointObject) => _libvcaWrapper.GetBoundingBox((int)pointObject.X, (int)pointObject.Y, (int)pointObject.Z, _Height, 360, 360).Points;

			// Build points
			_origin = GetPoint(new Point3D(_Origin.X, _Origin.Y, _Origin.Z));
			_peak = GetPoint(new Point3D(_Centroid.X, _Centroid.Y, _Centroid.Z - _Height * 2 / 3));

			_points = GetBoundingBox(new Point3D(_Centroid.X, _Centroid.Y, _Centroid.Z));

			return true;
		}

		/// <summary>
		/// Builds the points of the bounding box using our own math.
		/// </summary>
		/// <returns>True if the points are built successfully, false otherwise.</returns>
		private bool BuildPoints()
		{
			Func<Point3D, System.Drawing.PointF> GetPoint = (pointObject) =>
			{
				pointObject.Z = CamHeight - pointObject.Z;
				double zInverse = pointObject.Z != 0 ? 1 / pointObject.Z : 1;
				double x = pointObject.X * zInverse;
				double y = pointObject.Y * zInverse;

				double r = Math.Sqrt(x * x + y * y);
				double theta = Math.Atan(r);
				double thetaDist = theta + _D1[0] * Math.Pow(theta, 3) + _D1[1] * Math.Pow(theta, 5) + _D1[2] * Math.Pow(theta, 7) + _D1[3] * Math.Pow(theta, 9);
				double rInverse = r > 1e-8 ? 1 / r : 1;
				double thetaScaleTemp = r > 1e-8 ? thetaDist * rInverse : 1;
				double xDist = x * thetaScaleTemp;
				double yDist = y * thetaScaleTemp;
				double coeffX = xDist * _M1[0, 0] + _M1[0, 2];
				double coeffY = yDist * _M1[1, 1] + _M1[1, 2];
				coeffX = coeffX / _ORGWidth;
				coeffY = coeffY / _ORGHeight;

				return new System.Drawing.PointF((float)coeffX, (float)coeffY);
			};

			// GUARD CLAUSE
			if (_D1 == null || _M1 == null)
			{
				return false;
			}

			// Build points
			_origin = GetPoint(new Point3D(_Origin.X, _Origin.Y, 0));
			_peak = GetPoint(new Point3D(_Centroid.X, _Centroid.Y, _Height * 2 / 3));

			// Set TB
			_points[0] = GetPoint(new Point3D(_Centroid.X - 180, _Centroid.Y - 180, 0));
			_points[1] = GetPoint(new Point3D(_Centroid.X + 180, _Centroid.Y - 180, 0));
			_points[2] = GetPoint(new Point3D(_Centroid.X + 180, _Centroid.Y + 180, 0));
			_points[3] = GetPoint(new Point3D(_Centroid.X - 180, _Centroid.Y + 180, 0));

			// Set TU
			_points[4] = GetPoint(new Point3D(_Centroid.X - 180, _Centroid.Y - 180, _Height));
			_points[5] = GetPoint(new Point3D(_Centroid.X + 180, _Centroid.Y - 180, _Height));
			_points[6] = GetPoint(new Point3D(_Centroid.X + 180, _Centroid.Y + 180, _Height));
			_points[7] = GetPoint(new Point3D(_Centroid.X - 180, _Centroid.Y + 180, _Height));

			return true;
		}

		private bool BuildPointsMore()
		{
			Func<double, Tuple<double, double>> SinCos = (degrees) =>
			{
				double radian = degrees * Math.PI / 180.0;
				return new Tuple<double, double>(Math.Sin(radian), Math.Cos(radian));
			};


			Func<Point3D, Point3D> GetTransformedPoint = (pointWorld) =>
			{
				Tuple<double, double> rollSinCos = SinCos(_RollAngle), tiltSinCos = SinCos(_TiltAngle);
				double sin_roll = rollSinCos.Item1, cos_roll = rollSinCos.Item2, sin_tilt = tiltSinCos.Item1, cos_tilt = tiltSinCos.Item2;

				double[,] mtx =
				{
				{cos_roll,       sin_roll * cos_tilt,    sin_roll * sin_tilt},
				{-sin_roll,          cos_roll * cos_tilt,   cos_roll * sin_tilt},
				{0,              -sin_tilt,       cos_tilt}
			};

				return new Point3D
				{
					X = mtx[0, 0] * pointWorld.X + mtx[0, 1] * pointWorld.Y + mtx[0, 2] * pointWorld.Z,
					Y = mtx[1, 0] * pointWorld.X + mtx[1, 1] * pointWorld.Y + mtx[1, 2] * pointWorld.Z,
					Z = mtx[2, 0] * pointWorld.X + mtx[2, 1] * pointWorld.Y + mtx[2, 2] * pointWorld.Z
				};
			};

			Func<Point, Point> UndistortPointImpl = (point) =>
			{
				double i0, i1, x1, y1;

				i0 = (((point.X) - _Cx) / _F); // xD = (u - u0) / fx
				i1 = (((point.Y) - _Cy) / _F); // yD = (v - v0) / fy

				// Initial guess for undistortion (same as distorted point)
				x1 = i0;
				y1 = i1;

				// Iterative refinement (5 iterations)
				for (int n = 0; n < 5; n++)
				{
					double r2 = i0 * i0 + i1 * i1;
					double icDist = (1 + ((_K[7] * r2 + _K[6]) * r2 + _K[5]) * r2) /
									(1 + ((_K[4] * r2 + 1 * _K[1]) * r2 + _K[0]) * r2);

					double deltaX = 2 * _K[2] * i0 * i1 + _K[3] * (r2 + 2 * i0 * i0) + _K[8] * r2 + _K[9] * r2 * r2;
					double deltaY = _K[2] * (r2 + 2 * i1 * i1) + 2 * _K[3] * i0 * i1 + _K[10] * r2 + _K[11] * r2 * r2;

					// Update estimate
					i0 = (x1 - deltaX) * icDist;
					i1 = (y1 - deltaY) * icDist;
				}

				return new Point(i0, i1);
			};

			Func<Point, double[,], Point> Transform2D = (point, M) =>
			{
				return new Point
				{
					X = M[0, 0] * point.X + M[0, 1] * point.Y + M[0, 2],
					Y = M[1, 0] * point.X + M[1, 1] * point.Y + M[1, 2],
				};
			};

			Func<Point, Point> OriginToCylind = (point) =>
			{
				Point tempPoint = UndistortPointImpl(point);
				point.X = tempPoint.X * _F;
				point.Y = tempPoint.Y * _F;

				double newX = Math.Atan(Math.Abs(point.X / _R)) * (point.X > 0 ? 1 : -1);
				double newY = Math.Atan(Math.Abs(point.Y / Math.Sqrt(_R * _R + point.X * point.X))) * (point.Y > 0 ? 1 : -1);

				point.X = newX * _R;
				point.Y = newY * _R;

				var temptf = Transform2D(point, new double[,] { { 1, 0, 0 }, { 0, 1 / _Scale, 0 }, { 0, 0, 1 } });
				return new Point(temptf.X + _Cx, temptf.Y + _Cy);
			};

			Func<Point3D, Point> GetCommonLensProjectedPoint = (pointObject) =>
			{
				double oneOverZ = pointObject.Z != 0 ? 1 / pointObject.Z : 1;
				double x_ = pointObject.X * oneOverZ;
				double y_ = pointObject.Y * oneOverZ;

				double r_ = Math.Sqrt(x_ * x_ + y_ * y_);
				double r_2 = 2 * x_ * y_;
				double r_plus_x_a = Math.Pow(r_, 2) + 2 * x_ * x_;
				double r_plus_y_a = Math.Pow(r_, 2) + 2 * y_ * y_;

				double coef1 = 1 + _D1[0] * Math.Pow(r_, 2) + _D1[1] * Math.Pow(r_, 4) + _D1[4] * Math.Pow(r_, 6);
				double coef2 = 1 / (1 + _D1[5] * Math.Pow(r_, 2) + _D1[6] * Math.Pow(r_, 4) + _D1[7] * Math.Pow(r_, 6));

				double xDistorted = x_ * coef1 * coef2 + _D1[2] * r_2 + _D1[3] * r_plus_x_a + _D1[8] * Math.Pow(r_, 2) + _D1[9] * Math.Pow(r_, 4);
				double yDistorted = y_ * coef1 * coef2 + _D1[2] * r_plus_y_a + _D1[3] * r_2 + _D1[10] * Math.Pow(r_, 2) + _D1[11] * Math.Pow(r_, 4);

				double u = xDistorted * _M1[0, 0] + _M1[0, 2];
				double v = yDistorted * _M1[1, 1] + _M1[1, 2];

				return new Point(u, v);
			};


			Func<Point3D, Point> GetFisheyeLensProjectedPoint = (pointObject) =>
			{
				double oneOverZ = pointObject.Z != 0 ? 1.0 / pointObject.Z : 1;
				double x_ = pointObject.X * oneOverZ;
				double y_ = pointObject.Y * oneOverZ;

				// r, theta, theta_dist
				double r = Math.Sqrt(x_ * x_ + y_ * y_);
				double theta = Math.Atan(r);
				double thetaDist = theta + _D1[0] * Math.Pow(theta, 3) + _D1[1] * Math.Pow(theta, 5) +
								  _D1[2] * Math.Pow(theta, 7) + _D1[3] * Math.Pow(theta, 9);

				// compute x_dist / r, y_dist / r
				double rInverse = r > 1e-8 ? 1.0 / r : 1;
				double thetaScaleTemp = r > 1e-8 ? thetaDist * rInverse : 1;

				// point_x_dist, point_y_dist
				double xDist = x_ * thetaScaleTemp;
				double yDist = y_ * thetaScaleTemp;

				// map to image
				double u = xDist * _M1[0, 0] + _M1[0, 2];
				double v = yDist * _M1[1, 1] + _M1[1, 2];

				return new Point(u, v);
			};



			Func<Point3D, System.Drawing.PointF> GetPoint = (pointObject) =>
			{
				pointObject.Z = CamHeight - pointObject.Z;
				Point3D transformedPoint = GetTransformedPoint(pointObject);

				Point resultPoint = _isFishEye ? GetFisheyeLensProjectedPoint(transformedPoint) : GetCommonLensProjectedPoint(transformedPoint);

				return new System.Drawing.PointF
				{
					X = (float)resultPoint.X / _ORGWidth,
					Y = (float)resultPoint.Y / _ORGHeight
				};
			};


			// GUARD CLAUSE
			if (_D1 == null || _M1 == null)
			{
				return false;
			}

			// Build points
			_origin = GetPoint(new Point3D(_Origin.X, _Origin.Y, 0));
			_peak = GetPoint(new Point3D(_Centroid.X, _Centroid.Y, _Height * 2 / 3));

			// Set TB
			_points[0] = GetPoint(new Point3D(_Centroid.X - 180, _Centroid.Y - 180, 0));
			_points[1] = GetPoint(new Point3D(_Centroid.X + 180, _Centroid.Y - 180, 0));
			_points[2] = GetPoint(new Point3D(_Centroid.X + 180, _Centroid.Y + 180, 0));
			_points[3] = GetPoint(new Point3D(_Centroid.X - 180, _Centroid.Y + 180, 0));

			// Set TU
			_points[4] = GetPoint(new Point3D(_Centroid.X - 180, _Centroid.Y - 180, _Height));
			_points[5] = GetPoint(new Point3D(_Centroid.X + 180, _Centroid.Y - 180, _Height));
			_points[6] = GetPoint(new Point3D(_Centroid.X + 180, _Centroid.Y + 180, _Height));
			_points[7] = GetPoint(new Point3D(_Centroid.X - 180, _Centroid.Y + 180, _Height));

			return true;
		}

		/// <summary>
		/// Builds the shapes of the bounding box.
		/// </summary>
		public void BuildShapes()
		{
			Func<System.Drawing.PointF, System.Drawing.PointF, Path> CreateLinePath = (point1, point2) =>
			{
				Point realPoint1 = new Point { X = point1.X * _displaySize.Width, Y = point1.Y * _displaySize.Height };
				Point realPoint2 = new Point { X = point2.X * _displaySize.Width, Y = point2.Y * _displaySize.Height };
				return new Path
				{
					Data = new LineGeometry(realPoint1, realPoint2),
					Stroke = new SolidColorBrush(_color),
					StrokeThickness = 2
				};
			};

			_shapes.Clear();

			// Bottom path
			_shapes.Add(CreateLinePath(_points[0], _points[3]));
			for (int i = 3; i >= 1; i--)
			{
				_shapes.Add(CreateLinePath(_points[i], _points[i - 1]));
			}

			// Up path
			_shapes.Add(CreateLinePath(_points[4], _points[7]));
			for (int i = 7; i >= 5; i--)
			{
				_shapes.Add(CreateLinePath(_points[i], _points[i - 1]));
			}

			// Middle path
			for (int i = 0; i < 4; i++)
			{
				_shapes.Add(CreateLinePath(_points[i], _points[i + 4]));
			}
		}
    }
}
