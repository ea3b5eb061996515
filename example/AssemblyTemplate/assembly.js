// assembly.js
