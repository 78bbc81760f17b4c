/* local sample placeholder for knockout-3.4.0.js */
