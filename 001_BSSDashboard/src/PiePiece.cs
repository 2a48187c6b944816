using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BSSDashboard
{
    /// <summary>
    /// PiePiece extends System.Windows.Shape and implements  a draw.
    /// </summary>
    public class PiePiece : Shape
    {
        /// <summary>
        /// Radius Dependency Property
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("RadiusProperty", typeof (double), typeof (PiePiece),
                                        new FrameworkPropertyMetadata((double) 0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.
                                                                          AffectsRender));

        /// <summary>
        /// InnerRadius Dependency Property
        /// </summary>
        public static readonly DependencyProperty InnerRadiusProperty =
            DependencyProperty.Register("InnerRadiusProperty", typeof (double), typeof (PiePiece),
                                        new FrameworkPropertyMetadata((double) 0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.
                                                                          AffectsRender));

        /// <summary>
        /// WedgeAngle Dependency Property
        /// </summary>
        public static readonly DependencyProperty WedgeAngleProperty =
            DependencyProperty.Register("WedgeAngleProperty", typeof (double), typeof (PiePiece),
                                        new FrameworkPropertyMetadata((double) 0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.
                                                                          AffectsRender));

        /// <summary>
        /// RotationAngle Dependency Property
        /// </summary>
        public static readonly DependencyProperty RotationAngleProperty =
            DependencyProperty.Register("RotationAngleProperty", typeof (double), typeof (PiePiece),
                                        new FrameworkPropertyMetadata((double) 0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.
                                                                          AffectsRender));

        /// <summary>
        /// Center X Coordinate Dependency Property
        /// </summary>
        public static readonly DependencyProperty CenterXProperty =
            DependencyProperty.Register("CenterXProperty", typeof (double), typeof (PiePiece),
                                        new FrameworkPropertyMetadata((double) 0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.
                                                                          AffectsRender));

        /// <summary>
        /// Center Y Coordinate Dependency Property
        /// </summary>
        public static readonly DependencyProperty CenterYProperty =
            DependencyProperty.Register("CenterYProperty", typeof (double), typeof (PiePiece),
                                        new FrameworkPropertyMetadata((double) 0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.
                                                                          AffectsRender));

        /// <summary>
        /// Percentage Dependency Property
        /// </summary>
        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("PercentageProperty", typeof (double), typeof (PiePiece),
                                        new FrameworkPropertyMetadata((double) 0));

        /// <summary>
        /// Pie Piece Value Dependency Property
        /// </summary>
        public static readonly DependencyProperty PieceValueProperty =
            DependencyProperty.Register("PieceValueProperty", typeof (double), typeof (PiePiece),
                                        new FrameworkPropertyMetadata((double) 0));

        /// <summary>
        /// Gets or sets the radius of the Pie piece
        /// </summary>
        public double Radius
        {
            get
            {
                return (double) GetValue(RadiusProperty);
            }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the  inner radius of this Pie piece
        /// </summary>
        public double InnerRadius
        {
            get
            {
                return (double) GetValue(InnerRadiusProperty);
            }
            set { SetValue(InnerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the angle of the wedge for the pie piece
        /// </summary>
        public double WedgeAngle
        {
            get
            {
                return (double) GetValue(WedgeAngleProperty);
            }
            set
            {
                SetValue(WedgeAngleProperty, value);
                // Percentage is a fraction of a full circle, not 0..100. For example, a WedgeAngle
                // of 90 gives 0.25. It is updated only when WedgeAngle is assigned through this
                // setter.
                Percentage = value /360;
            }
        }

        /// <summary>
        /// Gets or sets the angle from North to start the Pie Piece
        /// </summary>
        public double RotationAngle
        {
            get
            {
                return (double) GetValue(RotationAngleProperty);
            }
            set { SetValue(RotationAngleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the X center of the Pie Piece
        /// </summary>
        public double CenterX
        {
            get
            {
                return (double) GetValue(CenterXProperty);
            }
            set { SetValue(CenterXProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Y center of the Pie Piece
        /// </summary>
        public double CenterY
        {
            get
            {
                return (double) GetValue(CenterYProperty);
            }
            set { SetValue(CenterYProperty, value); }
        }

        /// <summary>
        /// Gets the percentage of the pie chart this takes up
        /// </summary>
        public double Percentage
        {
            get
            {
                return (double) GetValue(PercentageProperty);
            }
            // The setter is private so that Percentage only changes as the WedgeAngle setter
            // derives it.
            private set { SetValue(PercentageProperty, value); }
        }

        /// <summary>
        /// Gets the value of this piece
        /// </summary>
        public double PieceValue
        {
            get
            {
                return (double) GetValue(PieceValueProperty);
            }
            set { SetValue(PieceValueProperty, value); }
        }

        /// <summary>
        /// Shape Override DefiningGeometery.  Computes the shape of the PiePiece.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Create a StreamGeometry
                var geometry = new StreamGeometry();
                // With EvenOdd, overlapping parts of the one figure render as holes rather than
                // doubled fill.
                geometry.FillRule = FillRule.EvenOdd;

                // Open a StreamGeometryContext
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    // This writes one closed figure into the context, and the using block then
                    // finishes the geometry.
                    DrawGeometry(ctx);
                }

                // Freeze the geometry (make it unmodifiable)
                // for additional performance benefits.
                geometry.Freeze();

                // The geometry is rebuilt each time it is read. The AffectsMeasure and
                // AffectsRender flags on the size and angle properties make WPF read it again
                // after a change.
                return geometry;
            }
        }

        /// <summary>
        /// Draws the geometry for the pie piece
        /// </summary>
        /// <param name="context">StreamGeometryContext to use to draw the PiePiece</param>
        private void DrawGeometry(StreamGeometryContext context)
        {
            // The points are computed around the origin and then shifted by CenterX and CenterY.
            Point innerArcStartPoint = ComputeCartesianCoordinate(RotationAngle, InnerRadius);
            innerArcStartPoint.Offset(CenterX, CenterY);
            Point innerArcEndPoint = ComputeCartesianCoordinate(RotationAngle + WedgeAngle, InnerRadius);
            innerArcEndPoint.Offset(CenterX, CenterY);

            Point outerArcStartPoint = ComputeCartesianCoordinate(RotationAngle, Radius);
            outerArcStartPoint.Offset(CenterX, CenterY);
            Point outerArcEndPoint = ComputeCartesianCoordinate(RotationAngle + WedgeAngle, Radius);
            outerArcEndPoint.Offset(CenterX, CenterY);

            // ArcTo needs this to pick the longer of the two possible arcs between the endpoints.
            // For example, a wedge of 270 takes the long way round. At 360 the start and end
            // points coincide, so the arc draws nothing. WedgeAngle should therefore stay below
            // 360.
            bool isLargeArc = WedgeAngle > 180;

            var outerArcSize = new Size(Radius, Radius);
            var innerArcSize = new Size(InnerRadius, InnerRadius);

            // Set the initial figure to draw
            context.BeginFigure(innerArcStartPoint, true, true);
            // The outline runs inner start, outer start, clockwise along the outer edge, inner
            // end, then back along the inner edge. With InnerRadius 0 the inner points meet at the
            // center and the result is a plain pie wedge.
            context.LineTo(outerArcStartPoint, true, true);
            context.ArcTo(outerArcEndPoint, outerArcSize, 0, isLargeArc, SweepDirection.Clockwise, true, true);
            context.LineTo(innerArcEndPoint, true, true);
            // The inner arc runs counterclockwise because it travels back toward the start. This
            // keeps the outline from crossing itself.
            context.ArcTo(innerArcStartPoint, innerArcSize, 0, isLargeArc, SweepDirection.Counterclockwise, true,
                          true);
        }

        /// <summary>
        /// Computes the cartesian coordinate from polar (angle, r)
        /// </summary>
        /// <param name="angle">Polar angle</param>
        /// <param name="radius">Polar R</param>
        /// <returns>Cartesian coordinate</returns>
        private Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // Subtracting 90 puts angle 0 at the top. Screen y grows downward, so increasing
            // angles turn clockwise. For radius 10, angle 0 gives (0,-10) and angle 90 gives
            // (10,0).
            double angleRad = (Math.PI/180.0)*(angle - 90);
            double x = radius*Math.Cos(angleRad);
            double y = radius*Math.Sin(angleRad);
            return new Point(x, y);
        }
    }
}
